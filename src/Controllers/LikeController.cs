/*
 * Exposes HTTP POST endpoints that let a user like a goods item, cancel that like, or read back
 * its state. Each user and goods pair has a Like_Goods record whose stateLike flag moves between
 * HavingLiked and Canceled, and the goods row keeps a running likes counter. Every endpoint first
 * confirms the user exists, and every endpoint always returns an OK or error status code with its
 * text. The two write endpoints change the like record and the counter inside one
 * TransactionScope, and the counter moves only after the record write reports success.
 */
using Common;
using Common.API;
using Common.Define;
using Model;
using syvitia.Models.QueryModel;
using syvitia.Models.ResultModel;
using System;
using System.Linq;
using System.Transactions;
using System.Web.Http;


namespace syvitia.Controllers
{
    public class LikeController : ApiController
    {
        /// <summary>
        /// Writes Like_Goods records; lookups of those records go through db instead.
        /// </summary>
        private BaseDao<Like_Goods> baseDao = null;
        /// <summary>
        /// Reads and updates the goods row whose likes counter follows the like records.
        /// </summary>
        private BaseDao<Goods_Goods> goodsBaseDao = null;
        /// <summary>
        /// Used for the existence and lookup queries; each controller instance creates its own
        /// context along with both DAOs.
        /// </summary>
        private syvitiaEntities db = null;

        public LikeController()
        {
            this.baseDao = new BaseDao<Like_Goods>();
            this.goodsBaseDao = new BaseDao<Goods_Goods>();
            this.db = new syvitiaEntities();
        }

        /// <summary>
        /// 【点好评】
        /// </summary>
        [HttpPost]
        public ResultData AddLike(LikeQuery entity)
        {
            // code and msg start as OK and are overwritten only by a detected condition or an
            // exception; the finally block copies them into result on every path.
            var result = new ResultData();

            int code = (int)StatusCodeEnum.OK;
            string msg = StatusCodeEnum.OK.GetEnumText();

            try
            {
                //检查用户存在与否
                var user = db.Sys_Users.FirstOrDefault(u => u.id == entity.userId);
                if (user != null)
                {
                    // If an exception skips Complete, disposing the scope rolls back the work
                    // enlisted in it, so a record change and its counter change are not committed
                    // separately.
                    using (TransactionScope tran = new TransactionScope())
                    {
                        //检查判定否
                        var like = db.Like_Goods.FirstOrDefault(l => l.userId == entity.userId && l.goodsId == entity.goodsId);
                        if (like != null)//如果存在
                        {
                            // Only a Canceled record is reactivated; a record that is already
                            // HavingLiked falls to the HaveLiked status and the counter is left
                            // alone.
                            if (like.stateLike == (int)Configure.stateLike.Canceled)//判定状态是否为已取消
                            {
                                like.stateLike = (int)Configure.stateLike.HavingLiked;
                                if (baseDao.Update(like))
                                {
                                    Goods_Goods goods = goodsBaseDao.GetById(entity.goodsId);
                                    // A null counter is treated as 0, so an unset likes becomes 1
                                    // and a likes of 5 becomes 6.
                                    int likeCounts = goods.likes == null ? 0 : Convert.ToInt32(goods.likes);
                                    goods.likes = likeCounts + 1;
                                    goodsBaseDao.Update(goods);
                                }
                            }
                            else
                            {
                                code = (int)StatusCodeEnum.HaveLiked;
                                msg = StatusCodeEnum.HaveLiked.GetEnumText();
                            }
                        }
                        else
                        {
                            // The first like for a pair creates the record; createTime is stored
                            // as text in local server time to the second.
                            Like_Goods entityLike = new Like_Goods()
                            {
                                goodsId = entity.goodsId,
                                userId = entity.userId,
                                stateLike = (int)Configure.stateLike.HavingLiked,
                                createTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                            };
                            if (baseDao.Insert(entityLike))
                            {
                                Goods_Goods goods = goodsBaseDao.GetById(entity.goodsId);
                                int likeCounts = goods.likes == null ? 0 : Convert.ToInt32(goods.likes);
                                goods.likes = likeCounts + 1;
                                goodsBaseDao.Update(goods);
                            }
                        }
                        // Complete also runs on the HaveLiked path, where nothing was written.
                        tran.Complete();
                    }
                }
                else
                {
                    code = (int)StatusCodeEnum.AccountNotExists;
                    msg = StatusCodeEnum.AccountNotExists.GetEnumText();
                }
            }
            catch (Exception ex)
            {
                code = (int)StatusCodeEnum.SysError;
                msg = StatusCodeEnum.SysError.GetEnumText();

                // The error is logged here, while the caller only receives the generic SysError
                // code and text.
                LogHelper.ErrorLog(GetType(), ex);
            }
            finally
            {
                result.statusCode = code;
                result.info = msg;
            }
            return result;
        }

        /// <summary>
        /// 【取消好评】
        /// </summary>
        [HttpPost]
        public ResultData CancelLike(LikeQuery entity)
        {
            var result = new ResultData();

            int code = (int)StatusCodeEnum.OK;
            string msg = StatusCodeEnum.OK.GetEnumText();

            try
            {
                //检查用户存在与否
                var user = db.Sys_Users.FirstOrDefault(u => u.id == entity.userId);
                if (user != null)
                {
                    using (TransactionScope tran = new TransactionScope())
                    {
                        //检查判定否
                        var like = db.Like_Goods.FirstOrDefault(l => l.userId == entity.userId && l.goodsId == entity.goodsId && l.stateLike==(int)Configure.stateLike.HavingLiked);

                        // When nothing matches, no write happens and the status stays OK, so
                        // cancelling a like that is not active still reports success.
                        if (like !=null)//已经点赞的记录
                        {
                            // goodsId and userId are set to the values the query just matched on,
                            // and the change is in stateLike and cancelTime.
                            like.goodsId = entity.goodsId;
                            like.userId = entity.userId;
                            like.stateLike = (int)Configure.stateLike.Canceled;
                            like.cancelTime= DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                            if (baseDao.Update(like))
                            {
                                Goods_Goods goods = goodsBaseDao.GetById(entity.goodsId);
                                int likeCounts = goods.likes == null ? 0 : Convert.ToInt32(goods.likes);
                                // The counter drops by one only after the state change is saved;
                                // for example likes 3 becomes 2.
                                goods.likes = likeCounts - 1;
                                goodsBaseDao.Update(goods);
                            }

                        }                        
                        tran.Complete();
                    }
                }
                else
                {
                    code = (int)StatusCodeEnum.AccountNotExists;
                    msg = StatusCodeEnum.AccountNotExists.GetEnumText();
                }
            }
            catch (Exception ex)
            {
                code = (int)StatusCodeEnum.SysError;
                msg = StatusCodeEnum.SysError.GetEnumText();

                LogHelper.ErrorLog(GetType(), ex);
            }
            finally
            {
                result.statusCode = code;
                result.info = msg;
            }
            return result;
        }

        /// <summary>
        /// 获取对某商品好评结果
        /// </summary>
        [HttpPost]
        public ResultObj<LikeResult> GetLike(LikeQuery entity)
        {
            var result = new ResultObj<LikeResult>();
            int code = (int)StatusCodeEnum.OK;
            string msg = StatusCodeEnum.OK.GetEnumText();

            try
            {
                //检查用户存在与否
                var user = db.Sys_Users.FirstOrDefault(u => u.id == entity.userId);
                if (user != null)
                {

                    // GetLike only reads, so it opens no transaction.
                    LikeResult model = new LikeResult();

                    //检查判定否
                    var like = db.Like_Goods.FirstOrDefault(l => l.userId == entity.userId && l.goodsId == entity.goodsId);
                    if (like != null)
                    {
                        // Enum.GetName turns the stored integer into the matching stateLike member
                        // name, such as HavingLiked, and gives null for a value with no member.
                        model.stateLikeName = Enum.GetName(typeof(Configure.stateLike), like.stateLike);
                        model.userId = like.userId;
                        model.goodsId = like.goodsId;
                        model.stateLike = like.stateLike;
                        model.createTime = like.createTime;
                        model.cancelTime = like.cancelTime;

                        result.body = model;
                    }
                    else
                    {
                        // With no record, body stays unset and the NoLikeInfo status tells the
                        // caller no like was ever made.
                        code = (int)StatusCodeEnum.NoLikeInfo;
                        msg = StatusCodeEnum.NoLikeInfo.GetEnumText();
                    }
                    
                    
                }
                else
                {
                    code = (int)StatusCodeEnum.AccountNotExists;
                    msg = StatusCodeEnum.AccountNotExists.GetEnumText();
                }
            }
            catch (Exception ex)
            {
                code = (int)StatusCodeEnum.SysError;
                msg = StatusCodeEnum.SysError.GetEnumText();

                LogHelper.ErrorLog(GetType(), ex);
            }
            finally
            {
                // As in the other endpoints, the finally block fills the status even after an
                // exception, in which case body is left unset.
                result.statusCode = code;
                result.info = msg;
            }
            return result;
        }
    }
}
