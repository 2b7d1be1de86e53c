/*
 * Handles the POST endpoints of a user's account area. They pay orders from the stored balance,
 * record referral relations, create and cancel withdrawals, confirm receipt, update payout details
 * and report whether an order is a first purchase of a grade. Every action starts with status OK
 * and replaces the status and text when a check fails. Any exception becomes 内部错误 with a log
 * entry, and the finally block copies the status into the response. BalancePay is the main path:
 * inside a TransactionScope it debits the buyer, writes ledger rows through InsertInOutDetail,
 * marks orders paid, may rewrite userGrade, and credits up to two uplines found in the User_Rela
 * rows that MyShare creates, with RecommendChannelMethod handling channel goods. Reads go through
 * one shared syvitiaEntities context, while most writes go through the BaseDao instances built in
 * the constructor.
 */
using Common;
using Common.API;
using Common.Define;
using Model;
using syvitia.Models;
using syvitia.Models.QueryModel;
using syvitia.Models.ResultModel;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Transactions;
using System.Web;
using System.Web.Http;

namespace syvitia.Controllers
{
    /// <summary>
    /// Web API controller whose public actions each take a query model from the request body and
    /// return a ResultData or ResultObj carrying statusCode and info.
    /// </summary>
    public class MyCenterController : ApiController
    {
        /// <summary>
        /// Inserts Pay_InOutDetail ledger rows; InsertInOutDetail, CreateWithdraw and
        /// WithdrawResult all write through it.
        /// </summary>
        BaseDao<Pay_InOutDetail> baseDao = null;
        /// <summary>
        /// Persists Sys_Users changes: balance debits, commission credits and refunds, and the
        /// payout fields set in UpdateUserInfo.
        /// </summary>
        BaseDao<Sys_Users> userBaseDao = null;
        /// <summary>
        /// Inserts new Pay_With withdrawal requests and saves their state changes.
        /// </summary>
        BaseDao<Pay_With> payWithBaseDao = null;
        /// <summary>
        /// Inserts the User_Rela referral rows built in MyShare.
        /// </summary>
        BaseDao<User_Rela> userRelaBaseDao = null;
        /// <summary>
        /// Loads orders by id for BalancePay and saves order state changes.
        /// </summary>
        BaseDao<Order_Order> orderBaseDao = null;
        BaseDao<Goods_Goods> goodsBaseDao = null;
        /// <summary>
        /// Shared context for reads. Entities loaded through it stay tracked, so each
        /// db.SaveChanges call in BalancePay also writes any other pending in-memory edits on those
        /// objects, such as a balance already changed before the call.
        /// </summary>
        syvitiaEntities db = null;

        /// <summary>
        /// Web API builds a new controller for each request, so each request gets its own context
        /// and DAO instances.
        /// </summary>
        public MyCenterController()
        {
            this.baseDao = new BaseDao<Pay_InOutDetail>();
            this.userBaseDao = new BaseDao<Sys_Users>();
            this.payWithBaseDao = new BaseDao<Pay_With>();
            this.userRelaBaseDao = new BaseDao<User_Rela>();
            this.orderBaseDao = new BaseDao<Order_Order>();
            this.goodsBaseDao = new BaseDao<Goods_Goods>();
            this.db = new syvitiaEntities();
        }
        //用户余额支付
        [HttpPost]
        public Model.ResultData BalancePay(BalancePayQuery entity)
        {
            // Pays one or more comma-separated orders from the buyer's balance. Each order is
            // checked on its own, and a failed check sets the status and moves to the next id with
            // continue. Orders that passed stay paid, and the returned status reflects the last
            // failure met in loop order. If every order passes, the status stays OK.
            Model.ResultData resultMsg = new Model.ResultData();
            int statusCode = (int)StatusCodeEnum.OK;
            string info = StatusCodeEnum.OK.GetEnumText();
            try
            {
                // One timestamp string, shared by every order update and ledger row written in
                // this call.
                string now = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // The buyer is identified by openId; an unknown openId skips all work and returns
                // 验证数据失败.
                var user = db.Sys_Users.FirstOrDefault(u => u.openId == entity.openId);
                // First Sys_BaseSet row, holding every commission rate used below. It is read
                // once, before the transaction, and is dereferenced only in the commission
                // branches.
                var baseSet = db.Sys_BaseSet.FirstOrDefault();
                if (user != null)
                {
                    // Work that enlists in this ambient transaction is rolled back when an
                    // exception leaves the block before scope.Complete, and the catch then reports
                    // 内部错误.
                    using (var scope = new TransactionScope())
                    {
                        //在事务内重新读取余额，并发的支付不会用到旧余额
                        db.Entry(user).Reload();
                        // "3,7" yields two ids processed in that order. An empty or non-numeric
                        // entry makes Convert.ToInt32 throw, which ends the whole call in the
                        // catch.
                        string[] orderIds = entity.orderIds.Split(',');
                        for (int i = 0; i < orderIds.Count(); i++)
                        {
                            var order = orderBaseDao.GetById(Convert.ToInt32(orderIds[i]));
                            //只能支付本人待支付的订单
                            if (order.usersId != user.id || order.orderState != (int)OrderStateEnum.待支付)
                            {
                                // Another user's order, or one not in 待支付, is skipped here before
                                // any balance or password check.
                                statusCode = (int)StatusCodeEnum.订单不存在;
                                info = StatusCodeEnum.订单不存在.GetEnumText();
                                continue;
                            }
                            decimal totalPrice = Convert.ToDecimal(order.totalPrice);
                            int goodsNum = Convert.ToInt32(order.goodsNum);
                            // The ordered goods decide below whether membership commissions or
                            // channel commissions apply.
                            var goods = db.Goods_Goods.FirstOrDefault(o => o.id == order.goodsId);
                            if (string.IsNullOrEmpty(user.payPassword))
                            {
                                // The password check sits inside the loop, so a user with no pay
                                // password gets every order skipped with this status.
                                statusCode = (int)StatusCodeEnum.未设置支付密码;
                                info = StatusCodeEnum.未设置支付密码.GetEnumText();
                                continue;
                            }
                            //支付密码
                            if (entity.payPassword == EncryPassword.Decrypt(user.payPassword))
                            {
                                #region 用户身份判断及置成已支付
                                //扣金额
                                if (user.balance >= totalPrice)
                                {
                                    // The check above keeps the balance from going negative. For
                                    // example, a balance of 100 paying a 30 order leaves 70. A
                                    // second order of 80 in the same call then fails with 余额不足,
                                    // because the in-memory user already holds 70.
                                    user.balance = user.balance - totalPrice;
                                    userBaseDao.Update(user);
                                    //台账
                                    InsertInOutDetail(now, user.id, order, totalPrice, (int)Configure.tradeType.支出, (int)PayPathEnum.BalancePay, "消费");
                                    // State, pay time and pay path are set only after the debit
                                    // and its negative ledger row. Commissions below run only on
                                    // this success path.
                                    order.orderState = (int)OrderStateEnum.已支付;
                                    order.payDateTime = now;
                                    order.payPath = (int)PayPathEnum.BalancePay;
                                    orderBaseDao.Update(order);//更改订单状态
                                    #region 购买会员商品，添加推荐人提成
                                    // Goods typed as 免费会员 or VIP会员 take the membership referral
                                    // path. Any other goods type takes the channel path in the
                                    // else branch.
                                    if (goods.goodsType == (int)MyUserGradeEnum.免费会员 || goods.goodsType == (int)MyUserGradeEnum.VIP会员)
                                    {
                                        // userGrade is a string of grade codes matched here by
                                        // substring. This branch covers a 免费会员 buyer buying 免费会员
                                        // goods.
                                        if (user.userGrade.Contains(Convert.ToString((int)MyUserGradeEnum.免费会员)) && goods.goodsType == (int)MyUserGradeEnum.免费会员)
                                        {
                                            #region 推荐人身份判断并操作提成
                                            //获取当前用户的推荐人
                                            var rela = db.User_Rela.FirstOrDefault(r => r.openId == user.openId && r.level == (int)InOrDirectMemberEnum.直接会员 && r.type == (int)MyUserGradeEnum.免费会员);
                                            // The indirect (间接会员) lookup is nested inside this
                                            // check, so a buyer with no direct 免费会员 relation pays
                                            // no commission at either level.
                                            if (rela != null)
                                            {
                                                var relaUser = db.Sys_Users.FirstOrDefault(u => u.openId == rela.pOpenId);
                                                if (relaUser != null)
                                                {
                                                    // Flat commission of recommendGoods × goodsNum ×
                                                    // goods.num. For example, a rate of 5 with goodsNum
                                                    // 2 and goods.num 3 credits 30 and writes a +30
                                                    // ledger row.
                                                    relaUser.balance = relaUser.balance + (baseSet.recommendGoods * goodsNum * goods.num);
                                                    userBaseDao.Update(relaUser);
                                                    InsertInOutDetail(now, relaUser.id, order, Convert.ToDecimal(baseSet.recommendGoods * goodsNum * goods.num), (int)TranTypeEnum.InCome, (int)PayPathEnum.Surplus, "提成");
                                                }
                                                //免费用户二级提成
                                                var relas = db.User_Rela.FirstOrDefault(r => r.openId == user.openId && r.level == (int)InOrDirectMemberEnum.间接会员 && r.type == (int)MyUserGradeEnum.免费会员);
                                                // The second-level upline gets the same flat
                                                // recommendGoods amount as the direct one.
                                                if (relas != null)
                                                {
                                                    var sysUser = db.Sys_Users.FirstOrDefault(u => u.openId == relas.pOpenId);
                                                    if (sysUser != null)
                                                    {
                                                        sysUser.balance = sysUser.balance + (baseSet.recommendGoods * goodsNum * goods.num);
                                                        userBaseDao.Update(sysUser);
                                                        InsertInOutDetail(now, sysUser.id, order, Convert.ToDecimal(baseSet.recommendGoods * goodsNum * goods.num), (int)TranTypeEnum.InCome, (int)PayPathEnum.Surplus, "提成");
                                                    }
                                                }
                                            }
                                            #endregion
                                        }
                                        else if (user.userGrade.Contains(Convert.ToString((int)MyUserGradeEnum.免费会员)) && goods.goodsType == (int)MyUserGradeEnum.VIP会员)
                                        {
                                            // Swaps the 免费会员 code for the VIP会员 code inside
                                            // userGrade and saves it through the tracked context.
                                            // A later order in the same call then falls into the
                                            // VIP-buyer branch.
                                            user.userGrade = user.userGrade.Replace(Convert.ToString((int)MyUserGradeEnum.免费会员), Convert.ToString((int)MyUserGradeEnum.VIP会员));
                                            db.SaveChanges();
                                            //获取当前用户的推荐人
                                            var rela = db.User_Rela.FirstOrDefault(r => r.openId == user.openId && r.level == (int)InOrDirectMemberEnum.直接会员 && r.type == (int)MyUserGradeEnum.免费会员);
                                            if (rela != null)
                                            {
                                                var relaUser = db.Sys_Users.FirstOrDefault(u => u.openId == rela.pOpenId);
                                                if (relaUser != null)
                                                {
                                                    // Looks for another direct 免费会员-type downline of the
                                                    // referrer (excluding the buyer) whose grade
                                                    // contains the VIP code. Both openIds are passed as
                                                    // parameters, and the enum values are concatenated
                                                    // in as quoted integers.
                                                    string pOpenIdSql = "select openId from User_Rela where pOpenId=@pOpenId and level='" + (int)InOrDirectMemberEnum.直接会员 + "' and type='" + (int)MyUserGradeEnum.免费会员 + "' and openId!=@openId";
                                                    string sqlUser = "select top 1 * from Sys_Users where openId in(" + pOpenIdSql + ") and userGrade like '%" + Convert.ToString((int)MyUserGradeEnum.VIP会员) + "%'";
                                                    // A non-null result means the referrer already has a
                                                    // VIP downline, which selects recommendOffice.
                                                    // Otherwise recommendOfficeFirst applies.
                                                    var realSysUser = db.Database.SqlQuery<Sys_Users>(sqlUser, new SqlParameter("@pOpenId", relaUser.openId ?? string.Empty), new SqlParameter("@openId", user.openId ?? string.Empty)).FirstOrDefault();
                                                    if (realSysUser != null)
                                                    {
                                                        // Percentage commission: totalPrice 200 with
                                                        // recommendOffice 10 credits 200 × 0.10 = 20.
                                                        relaUser.balance = relaUser.balance + (totalPrice * Convert.ToDecimal(baseSet.recommendOffice * 0.01));
                                                        InsertInOutDetail(now, relaUser.id, order, totalPrice * Convert.ToDecimal(baseSet.recommendOffice * 0.01), (int)TranTypeEnum.InCome, (int)PayPathEnum.Surplus, "提成");
                                                    }
                                                    else
                                                    {
                                                        relaUser.balance = relaUser.balance + (totalPrice * Convert.ToDecimal(baseSet.recommendOfficeFirst * 0.01));
                                                        InsertInOutDetail(now, relaUser.id, order, totalPrice * Convert.ToDecimal(baseSet.recommendOfficeFirst * 0.01), (int)TranTypeEnum.InCome, (int)PayPathEnum.Surplus, "提成");
                                                    }
                                                    // One Update covers whichever of the two percentage
                                                    // branches ran.
                                                    userBaseDao.Update(relaUser);
                                                }
                                                var relas = db.User_Rela.FirstOrDefault(r => r.openId == user.openId && r.level == (int)InOrDirectMemberEnum.间接会员 && r.type == (int)MyUserGradeEnum.免费会员);
                                                if (relas != null)
                                                {
                                                    var sysUser = db.Sys_Users.FirstOrDefault(u => u.openId == relas.pOpenId);
                                                    if (sysUser != null)
                                                    {
                                                        // The second level gets a flat recommendOfficeRepeat
                                                        // × goodsNum × goods.num, not a percentage.
                                                        sysUser.balance = sysUser.balance + (baseSet.recommendOfficeRepeat * goodsNum * goods.num);
                                                        userBaseDao.Update(sysUser);
                                                        InsertInOutDetail(now, sysUser.id, order, Convert.ToDecimal(baseSet.recommendOfficeRepeat * goodsNum * goods.num), (int)TranTypeEnum.InCome, (int)PayPathEnum.Surplus, "提成");
                                                    }
                                                }
                                            }
                                        }
                                        else if (user.userGrade.Contains(Convert.ToString((int)MyUserGradeEnum.VIP会员)) && (goods.goodsType == (int)MyUserGradeEnum.免费会员 || goods.goodsType == (int)MyUserGradeEnum.VIP会员))
                                        {
                                            //获取当前用户的推荐人
                                            var rela = db.User_Rela.FirstOrDefault(r => r.openId == user.openId && r.level == (int)InOrDirectMemberEnum.直接会员 && r.type == (int)MyUserGradeEnum.免费会员);
                                            // A buyer already holding the VIP code who buys either
                                            // membership goods. Both levels get the flat repeat
                                            // amount.
                                            if (rela != null)
                                            {
                                                var relaUser = db.Sys_Users.FirstOrDefault(u => u.openId == rela.pOpenId);
                                                if (relaUser != null)
                                                {
                                                    // With recommendOfficeRepeat 4, goodsNum 1 and
                                                    // goods.num 5, the direct upline gets 20.
                                                    relaUser.balance = relaUser.balance + (baseSet.recommendOfficeRepeat * goodsNum * goods.num);
                                                    userBaseDao.Update(relaUser);
                                                    InsertInOutDetail(now, relaUser.id, order, Convert.ToDecimal(baseSet.recommendOfficeRepeat * goodsNum * goods.num), (int)TranTypeEnum.InCome, (int)PayPathEnum.Surplus, "提成");
                                                }
                                                var relas = db.User_Rela.FirstOrDefault(r => r.openId == user.openId && r.level == (int)InOrDirectMemberEnum.间接会员 && r.type == (int)MyUserGradeEnum.免费会员);
                                                if (relas != null)
                                                {
                                                    var sysUser = db.Sys_Users.FirstOrDefault(u => u.openId == relas.pOpenId);
                                                    if (sysUser != null)
                                                    {
                                                        sysUser.balance = sysUser.balance + (baseSet.recommendOfficeRepeat * goodsNum * goods.num);
                                                        userBaseDao.Update(sysUser);
                                                        InsertInOutDetail(now, sysUser.id, order, Convert.ToDecimal(baseSet.recommendOfficeRepeat * goodsNum * goods.num), (int)TranTypeEnum.InCome, (int)PayPathEnum.Surplus, "提成");
                                                    }
                                                }
                                            }
                                        }
                                        //其他等级购买会员商品：已支付，无推荐提成
                                    }
                                    #endregion
                                    else
                                    {
                                        #region 增加推荐渠道提成
                                        //当前用户的渠道身份
                                        int userGradeFlag = user.userGrade.Contains("|") ? Convert.ToInt32(user.userGrade.Split('|')[1]) : 0;
                                        // The channel flag is the integer after '|' in userGrade,
                                        // so "X|N" gives N and a grade without '|' gives 0. A
                                        // VIP-sale order whose orderType exceeds the current flag
                                        // counts as the first purchase of a higher channel
                                        // identity. Every other case, including non-VIP sale
                                        // types, is a repeat purchase.
                                        if (goods.saleType == (int)SaleTypeEnum.VIP && userGradeFlag < order.orderType)
                                        {
                                            // With no channel part yet, the goods code is
                                            // appended: grade "X" becomes "X|C", where C is the
                                            // goods type code.
                                            if (!user.userGrade.Contains("|"))
                                            {
                                                if (goods.goodsType == (int)MyUserGradeEnum.办事员)
                                                {
                                                    user.userGrade += ("|" + Convert.ToString((int)MyUserGradeEnum.办事员));
                                                }
                                                if (goods.goodsType == (int)MyUserGradeEnum.特色用户)
                                                {
                                                    user.userGrade += ("|" + Convert.ToString((int)MyUserGradeEnum.特色用户));
                                                }
                                                if (goods.goodsType == (int)MyUserGradeEnum.开发者)
                                                {
                                                    user.userGrade += ("|" + Convert.ToString((int)MyUserGradeEnum.开发者));
                                                }
                                            }
                                            else
                                            {
                                                // With a channel part present, Replace raises the
                                                // code. Replace acts on the whole userGrade string,
                                                // because codes are located by substring.
                                                if (user.userGrade.Contains(Convert.ToString((int)MyUserGradeEnum.办事员)))
                                                {
                                                    if (goods.goodsType == (int)MyUserGradeEnum.特色用户)
                                                    {
                                                        user.userGrade = user.userGrade.Replace(Convert.ToString((int)MyUserGradeEnum.办事员), Convert.ToString((int)MyUserGradeEnum.特色用户));
                                                    }
                                                    if (goods.goodsType == (int)MyUserGradeEnum.开发者)
                                                    {
                                                        user.userGrade = user.userGrade.Replace(Convert.ToString((int)MyUserGradeEnum.办事员), Convert.ToString((int)MyUserGradeEnum.开发者));
                                                    }
                                                }
                                                // Runs after the previous block, so a grade just
                                                // raised to 特色用户 reaches here but changes only when
                                                // the goods are 开发者.
                                                if (user.userGrade.Contains(Convert.ToString((int)MyUserGradeEnum.特色用户)))
                                                {
                                                    if (goods.goodsType == (int)MyUserGradeEnum.开发者)
                                                    {
                                                        user.userGrade = user.userGrade.Replace(Convert.ToString((int)MyUserGradeEnum.特色用户), Convert.ToString((int)MyUserGradeEnum.开发者));
                                                    }
                                                }
                                            }
                                            // Persists the new grade through the context.
                                            // RecommendChannelMethod then compares channel flags
                                            // using this updated in-memory userGrade.
                                            db.SaveChanges();
                                            // isToBe 1 selects the percentage-based first-purchase
                                            // commission for the direct upline.
                                            RecommendChannelMethod(user, order, totalPrice, goodsNum, goods, baseSet, now, 1);
                                        }
                                        else
                                        {
                                            // isToBe 2 selects the flat repeat commission at both
                                            // levels.
                                            RecommendChannelMethod(user, order, totalPrice, goodsNum, goods, baseSet, now, 2);
                                        }
                                        #endregion
                                    }
                                }
                                else
                                {
                                    // Nothing was debited for this order, and later orders are
                                    // still attempted.
                                    statusCode = (int)StatusCodeEnum.余额不足;
                                    info = StatusCodeEnum.余额不足.GetEnumText();
                                    continue;
                                }
                                #endregion
                            }
                            else
                            {
                                // The compared password is the decrypted stored value; a mismatch
                                // skips only this order.
                                statusCode = (int)StatusCodeEnum.密码验证失败;
                                info = StatusCodeEnum.密码验证失败.GetEnumText();
                                continue;
                            }
                        }
                        // Reached after the loop even when some orders were skipped, so changes
                        // for the orders that passed are committed together.
                        scope.Complete();
                    }
                }
                else
                {
                    // No user matched the openId, and no transaction was opened.
                    statusCode = (int)StatusCodeEnum.验证数据失败;
                    info = StatusCodeEnum.验证数据失败.GetEnumText();
                }
            }
            catch (Exception ex)
            {
                // Any thrown exception, including bad ids or missing rows, is logged and reported
                // as this one status.
                statusCode = (int)StatusCodeEnum.内部错误;
                info = StatusCodeEnum.内部错误.GetEnumText();
                LogHelper.ErrorLog(GetType(), ex);
            }
            finally
            {
                // Runs on every path, so the response always carries the last status chosen.
                resultMsg.statusCode = statusCode;
                resultMsg.info = info;
            }
            return resultMsg;
        }


        /// <summary>
        /// 台账
        /// </summary>
        /// <param name="now"></param>
        /// <param name="userId"></param>
        /// <param name="order"></param>
        /// <param name="totalPrice"></param>
        /// <param name="tranType"></param>
        /// <param name="payPath"></param>
        /// <param name="description"></param>
        private void InsertInOutDetail(string now, int userId, Order_Order order, decimal totalPrice, int tranType, int payPath, string description)
        {
            // Writes one ledger row. The sign comes from prefixing "+" or "-" to the amount's text
            // and parsing it back, so 30 becomes -30 for any tranType other than
            // TranTypeEnum.InCome. Callers pass non-negative amounts.
            Pay_InOutDetail inOut = new Pay_InOutDetail();
            inOut.userId = userId;
            if (tranType == (int)TranTypeEnum.InCome)
            {
                inOut.amount = Convert.ToDecimal("+" + totalPrice);
            }
            else
            {
                inOut.amount = Convert.ToDecimal("-" + totalPrice);
            }
            inOut.tranType = tranType;
            inOut.tranDateTime = now;
            inOut.payPath = payPath;
            inOut.description = description;
            // The order's payOrderNO links each ledger row, including commission rows credited to
            // other users, back to the paying order.
            inOut.payOrderNO = order.payOrderNO;
            baseDao.Insert(inOut);
        }

        /// <summary>
        /// 增加推荐渠道提成共用方法
        /// </summary>
        /// <param name="user"></param>
        /// <param name="order"></param>
        /// <param name="totalPrice"></param>
        /// <param name="goodsNum"></param>
        /// <param name="goods"></param>
        /// <param name="baseSet"></param>
        /// <param name="now"></param>
        /// <param name="isToBe">1:首次购买渠道身份 2:复购</param>
        private void RecommendChannelMethod(Sys_Users user, Order_Order order, decimal totalPrice, int goodsNum, Goods_Goods goods, Sys_BaseSet baseSet, string now, int isToBe)
        {
            // Pays channel commissions for non-membership goods. It uses the buyer's direct
            // VIP会员-type relation, and only if that exists, the indirect one. Balances are changed
            // on tracked entities and saved through userBaseDao, and each credit gets a positive
            // ledger row.
            var rela = db.User_Rela.FirstOrDefault(r => r.openId == user.openId && r.level == (int)InOrDirectMemberEnum.直接会员 && r.type == (int)MyUserGradeEnum.VIP会员);
            //分佣给上一级
            if (rela != null)
            {
                var relaUser = db.Sys_Users.FirstOrDefault(u => u.openId == rela.pOpenId);
                if (relaUser != null)
                {
                    // A first channel purchase pays the direct upline a percentage of totalPrice;
                    // a repeat pays a flat per-unit amount.
                    if (isToBe == 1)
                    {
                        // Finds another direct VIP-type downline of the referrer (excluding the
                        // buyer) whose grade contains any of the three channel codes.
                        string pOpenIdSql = "select openId from User_Rela where pOpenId=@pOpenId and level='" + (int)InOrDirectMemberEnum.直接会员 + "' and type='" + (int)MyUserGradeEnum.VIP会员 + "' and openId !=@openId";
                        string sqlUser = "select top 1 * from Sys_Users where openId in(" + pOpenIdSql + ") and (userGrade like '%" + Convert.ToString((int)MyUserGradeEnum.办事员) + "%' or userGrade like '%" + Convert.ToString((int)MyUserGradeEnum.特色用户) + "%' or userGrade like '%" + Convert.ToString((int)MyUserGradeEnum.开发者) + "%')";
                        var otherSysUser = db.Database.SqlQuery<Sys_Users>(sqlUser, new SqlParameter("@pOpenId", relaUser.openId ?? string.Empty), new SqlParameter("@openId", user.openId ?? string.Empty)).FirstOrDefault();
                        // No such downline means the buyer is the referrer's first channel
                        // downline. Splitting on '|' then requires the referrer's userGrade to
                        // contain '|'; otherwise indexing throws and BalancePay ends in its catch.
                        if (otherSysUser == null)
                        {
                            //比较推荐人与当前用户的渠道身份
                            var relaGradeFlag = Convert.ToInt32(relaUser.userGrade.Split('|')[1]);
                            var userGradeFlag = user.userGrade.Contains("|") ? Convert.ToInt32(user.userGrade.Split('|')[1]) : 0;
                            // A referrer whose channel flag is at least the buyer's gets
                            // recommendChannelFirst. A buyer who now outranks the referrer
                            // triggers recommendHighChannelFirst instead.
                            if (relaGradeFlag >= userGradeFlag)
                            {
                                // totalPrice 1000 with a rate of 8 credits 1000 × 0.08 = 80.
                                relaUser.balance = relaUser.balance + (totalPrice * Convert.ToDecimal(baseSet.recommendChannelFirst * 0.01));
                                InsertInOutDetail(now, relaUser.id, order, totalPrice * Convert.ToDecimal(baseSet.recommendChannelFirst * 0.01), (int)TranTypeEnum.InCome, (int)PayPathEnum.Surplus, "提成");
                            }
                            else
                            {
                                relaUser.balance = relaUser.balance + (totalPrice * Convert.ToDecimal(baseSet.recommendHighChannelFirst * 0.01));
                                InsertInOutDetail(now, relaUser.id, order, totalPrice * Convert.ToDecimal(baseSet.recommendHighChannelFirst * 0.01), (int)TranTypeEnum.InCome, (int)PayPathEnum.Surplus, "提成");
                            }

                        }
                        else
                        {
                            // The referrer already has another channel downline, so the ordinary
                            // recommendChannel percentage applies.
                            relaUser.balance = relaUser.balance + (totalPrice * Convert.ToDecimal(baseSet.recommendChannel * 0.01));
                            InsertInOutDetail(now, relaUser.id, order, totalPrice * Convert.ToDecimal(baseSet.recommendChannel * 0.01), (int)TranTypeEnum.InCome, (int)PayPathEnum.Surplus, "提成");
                        }

                    }
                    else
                    {
                        // Repeat purchase: recommendChannelCommissionRepeat × goodsNum ×
                        // goods.num. For example, 3 × 2 × 1 credits 6.
                        relaUser.balance = relaUser.balance + (baseSet.recommendChannelCommissionRepeat * goodsNum * goods.num);
                        InsertInOutDetail(now, relaUser.id, order, Convert.ToDecimal(baseSet.recommendChannelCommissionRepeat * goodsNum * goods.num), (int)TranTypeEnum.InCome, (int)PayPathEnum.Surplus, "提成");
                    }
                    // A single save after whichever credit branch ran for the direct upline.
                    userBaseDao.Update(relaUser);
                }
                //分佣给上一级的上一级
                var relas = db.User_Rela.FirstOrDefault(r => r.openId == user.openId && r.level == (int)InOrDirectMemberEnum.间接会员 && r.type == (int)MyUserGradeEnum.VIP会员);
                // The second level is looked up only inside the direct-relation check, so an
                // indirect upline earns nothing when the direct relation is missing.
                if (relas != null)
                {
                    var relaUsers = db.Sys_Users.FirstOrDefault(u => u.openId == relas.pOpenId);
                    if (relaUsers != null)
                    {
                        // The second level always gets a flat amount; only the rate differs
                        // between first and repeat purchases.
                        if (isToBe == 1)
                        {
                            // First purchase: recommendChannelCommission × goodsNum × goods.num.
                            relaUsers.balance = relaUsers.balance + (baseSet.recommendChannelCommission * goodsNum * goods.num);
                            InsertInOutDetail(now, relaUsers.id, order, Convert.ToDecimal(baseSet.recommendChannelCommission * goodsNum * goods.num), (int)TranTypeEnum.InCome, (int)PayPathEnum.Surplus, "提成");
                        }
                        else
                        {
                            relaUsers.balance = relaUsers.balance + (baseSet.recommendChannelCommissionRepeat * goodsNum * goods.num);
                            InsertInOutDetail(now, relaUsers.id, order, Convert.ToDecimal(baseSet.recommendChannelCommissionRepeat * goodsNum * goods.num), (int)TranTypeEnum.InCome, (int)PayPathEnum.Surplus, "提成");
                        }
                        // Saves the indirect upline's balance after its credit.
                        userBaseDao.Update(relaUsers);
                    }
                }
            }
        }
        //我的分享
        [HttpPost]
        public Model.ResultData MyShare(MyShare entity)
        {
            // Records referral relations when a user arrives through a share: openId is the
            // recipient, and pOpenId is the sharer. Membership goods create 免费会员-type relations,
            // and other goods create VIP会员-type ones. In each case a direct row is written, plus
            // an indirect row pointing to the sharer's own direct upline when one exists.
            Model.ResultData resultMsg = new Model.ResultData();

            int statusCode = (int)StatusCodeEnum.OK;
            string info = StatusCodeEnum.OK.GetEnumText();
            // The three inputs are logged before any check, so rejected calls are recorded too.
            LogHelper.LogInfo(GetType(),"openId:" + entity.openId);
            LogHelper.LogInfo(GetType(), "pOpenId:" + entity.pOpenId);
            LogHelper.LogInfo(GetType(), "goodsId:" + entity.goodsId);
            try
            {
                // A user sharing to themselves is rejected before any lookup.
                if (entity.openId == entity.pOpenId)
                {
                    statusCode = (int)StatusCodeEnum.推荐人和使用人不能为同一个;
                    info = StatusCodeEnum.推荐人和使用人不能为同一个.GetEnumText();
                }
                else
                {
                    // An unknown goodsId stores nothing and still returns OK.
                    var goods = db.Goods_Goods.FirstOrDefault(g => g.id == entity.goodsId);
                    if (goods != null)
                    {
                        if (goods.goodsType == (int)MyUserGradeEnum.免费会员 || goods.goodsType == (int)MyUserGradeEnum.VIP会员)
                        {
                            // The VIP code as text, used below as a Contains filter on the
                            // sharer's userGrade.
                            string userGrade = ((int)MyUserGradeEnum.VIP会员).ToString();
                            //被分享人是免费会员时保存推荐关系，分享人有上级时再保存一条间接关系
                            //分享人信息
                            var user = db.Sys_Users.Where(u => u.openId == entity.pOpenId && u.userGrade.Contains(userGrade)).FirstOrDefault();
                            // Only a sharer whose grade contains the VIP code creates membership
                            // relations; otherwise the call returns OK with nothing stored.
                            if (user != null)
                            {
                                //获取推荐人信息
                                var rela = db.User_Rela.FirstOrDefault(r => r.openId == entity.openId && r.level == (int)InOrDirectMemberEnum.直接会员 && r.type == (int)MyUserGradeEnum.免费会员);
                                // Only the first qualifying share is kept; a recipient who already
                                // has a direct 免费会员 relation gets no new rows.
                                if (rela == null)
                                {
                                    //被分享人信息
                                    var sysUser = db.Sys_Users.FirstOrDefault(u => u.openId == entity.openId);
                                    //是免费会员
                                    if (sysUser.userGrade.Contains(Convert.ToString((int)MyUserGradeEnum.免费会员)))
                                    {
                                        //推荐关系直接保存
                                        var directMemberRela = new User_Rela();
                                        // Written only when the recipient's own grade contains the
                                        // 免费会员 code.
                                        directMemberRela.openId = entity.openId;
                                        directMemberRela.pOpenId = entity.pOpenId;
                                        directMemberRela.type = (int)MyUserGradeEnum.免费会员;
                                        directMemberRela.level = (int)InOrDirectMemberEnum.直接会员;
                                        userRelaBaseDao.Insert(directMemberRela);
                                        //查询推荐人的推荐人的信息
                                        var relaa = db.User_Rela.FirstOrDefault(r => r.openId == entity.pOpenId && r.level == (int)InOrDirectMemberEnum.直接会员 && r.type == (int)MyUserGradeEnum.免费会员);
                                        //当前推荐人是否有推荐人
                                        if (relaa != null)
                                        {
                                            //存当前推荐人上级，间接会员
                                            var inDirectMemberRela = new User_Rela();
                                            // The chain reaches two levels. If A shared to B and B
                                            // now shares to C, C gets a direct row to B and an
                                            // indirect row to A.
                                            inDirectMemberRela.openId = entity.openId;
                                            inDirectMemberRela.pOpenId = relaa.pOpenId;
                                            inDirectMemberRela.type = (int)MyUserGradeEnum.免费会员;
                                            inDirectMemberRela.level = (int)InOrDirectMemberEnum.间接会员;
                                            userRelaBaseDao.Insert(inDirectMemberRela);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Channel goods require a sharer whose userGrade holds a '|' channel
                            // part.
                            string userGrade = "|";
                            //渠道用户分享，直接存关系
                            //分享人信息
                            var user = db.Sys_Users.Where(u => u.openId == entity.pOpenId && u.userGrade.Contains(userGrade)).FirstOrDefault();
                            if (user != null)
                            {
                                //获取推荐人信息
                                var rela = db.User_Rela.FirstOrDefault(r => r.openId == entity.openId && r.level == (int)InOrDirectMemberEnum.直接会员 && r.type == (int)MyUserGradeEnum.VIP会员);
                                // As in the membership branch, an existing direct VIP会员-type
                                // relation blocks new rows. Here the recipient's grade is not
                                // checked.
                                if (rela == null)
                                {
                                    var directMemberRela = new User_Rela();
                                    directMemberRela.openId = entity.openId;
                                    directMemberRela.pOpenId = entity.pOpenId;
                                    directMemberRela.type = (int)MyUserGradeEnum.VIP会员;
                                    directMemberRela.level = (int)InOrDirectMemberEnum.直接会员;
                                    userRelaBaseDao.Insert(directMemberRela);
                                    //查询推荐人的推荐人的信息
                                    var relaa = db.User_Rela.FirstOrDefault(r => r.openId == entity.pOpenId && r.level == (int)InOrDirectMemberEnum.直接会员 && r.type == (int)MyUserGradeEnum.VIP会员);
                                    //当前推荐人是否有推荐人
                                    if (relaa != null)
                                    {
                                        //存当前推荐人上级，间接会员
                                        var inDirectMemberRela = new User_Rela();
                                        // The indirect row points to the sharer's own direct
                                        // VIP-type upline, giving two levels as in the membership
                                        // branch.
                                        inDirectMemberRela.openId = entity.openId;
                                        inDirectMemberRela.pOpenId = relaa.pOpenId;
                                        inDirectMemberRela.type = (int)MyUserGradeEnum.VIP会员;
                                        inDirectMemberRela.level = (int)InOrDirectMemberEnum.间接会员;
                                        userRelaBaseDao.Insert(inDirectMemberRela);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a recipient openId with no Sys_Users row, is logged and
                // reported as 内部错误.
                statusCode = (int)StatusCodeEnum.内部错误;
                info = StatusCodeEnum.内部错误.GetEnumText();
                LogHelper.ErrorLog(GetType(), ex);
            }
            finally
            {
                resultMsg.statusCode = statusCode;
                resultMsg.info = info;
            }
            return resultMsg;
        }
        //创建用户提现
        [HttpPost]
        public Model.ResultData CreateWithdraw(CreateWithdrawQuery entity)
        {
            // Creates a withdrawal request in state 审核中 and debits the full amount from the
            // balance at once. It also writes a negative ledger row linked by the request's
            // payOrderNO.
            Model.ResultData resultMsg = new Model.ResultData();
            int statusCode = (int)StatusCodeEnum.OK;
            string info = StatusCodeEnum.OK.GetEnumText();
            try
            {
                string now = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // The user is identified by id here, not by openId.
                var user = db.Sys_Users.FirstOrDefault(u => u.id == entity.userId);
                if (user != null)
                {
                    // Reloading inside the transaction makes the balance check below use the
                    // stored value.
                    using (var scope = new TransactionScope())
                    {
                        //在事务内重新读取余额，并发的提现不会都通过余额检查
                        db.Entry(user).Reload();
                        // Settings are read inside the transaction, unlike in BalancePay.
                        var baseSet = db.Sys_BaseSet.FirstOrDefault();
                        // Balance is checked before the minimum amount, so a request failing both
                        // checks reports 余额不足.
                        if (Convert.ToDecimal(user.balance) >= entity.amt)
                        {
                            // The requested amount must be at least withMinPrice; equal passes.
                            if (baseSet.withMinPrice <= entity.amt)
                            {
                                Pay_With payWith = new Pay_With();
                                payWith.userId = entity.userId;
                                // Prefix plus a timestamp down to seven fractional digits of a
                                // second.
                                payWith.payOrderNO = "with|" + System.DateTime.Now.ToString("yyyyMMddHHmmssfffffff");
                                payWith.amt = entity.amt;
                                // The service charge is a percentage taken off the payout. amt 100
                                // with withServiceCharge 2 gives actAmt 100 × 0.98 = 98, while the
                                // balance is still debited the full 100.
                                payWith.actAmt = entity.amt * (1 - (baseSet.withServiceCharge * Convert.ToDecimal(0.01)));//保存实际金额
                                payWith.withDateTime = now;
                                payWith.state = (int)WithStateEnum.审核中;
                                payWith.remark = entity.remark;
                                payWith.withDrawWay = entity.withDrawWay;
                                payWithBaseDao.Insert(payWith);
                                //用户金额减少
                                user.balance = user.balance - entity.amt;
                                // The full requested amount is deducted when the request is
                                // created, not when it is approved.
                                userBaseDao.Update(user);
                                //添加台账
                                var inOut = new Pay_InOutDetail();
                                inOut.userId = entity.userId;
                                inOut.description = "提现";
                                inOut.payOrderNO = payWith.payOrderNO;
                                // The ledger stores the requested amount, not actAmt, as a
                                // negative outflow.
                                inOut.amount = Convert.ToDecimal("-" + entity.amt);
                                inOut.tranType = (int)TranTypeEnum.Out;
                                inOut.payPath = (int)PayPathEnum.WithDraw;
                                inOut.tranDateTime = now;
                                baseDao.Insert(inOut);
                            }
                            else
                            {
                                statusCode = (int)StatusCodeEnum.提现金额不小于平台规定最小提现额度;
                                info = StatusCodeEnum.提现金额不小于平台规定最小提现额度.GetEnumText();
                            }
                        }
                        else
                        {
                            statusCode = (int)StatusCodeEnum.余额不足;
                            info = StatusCodeEnum.余额不足.GetEnumText();
                        }
                        // Also reached on the two rejection branches, which wrote nothing.
                        scope.Complete();
                    }
                }
                else
                {
                    // Unknown userId; nothing is written.
                    statusCode = (int)StatusCodeEnum.验证数据失败;
                    info = StatusCodeEnum.验证数据失败.GetEnumText();
                }
            }
            catch (Exception ex)
            {
                statusCode = (int)StatusCodeEnum.内部错误;
                info = StatusCodeEnum.内部错误.GetEnumText();
                LogHelper.ErrorLog(GetType(), ex);
            }
            finally
            {
                resultMsg.statusCode = statusCode;
                resultMsg.info = info;
            }
            return resultMsg;
        }

        //取消用户提现
        [HttpPost]
        public Model.ResultObj<WithdrawResult> WithdrawResult(WithdrawResult entity)
        {
            // Cancels a pending withdrawal and refunds its amount to the balance. The request is
            // matched by both id and userId, so only the owner's own request is found.
            Model.ResultObj<WithdrawResult> resultMsg = new Model.ResultObj<WithdrawResult>();
            int statusCode = (int)StatusCodeEnum.OK;
            string info = StatusCodeEnum.OK.GetEnumText();
            try
            {
                var user = db.Sys_Users.FirstOrDefault(u => u.id == entity.userId);
                if (user != null)
                {
                    //提现信息
                    var payWith = db.Pay_With.FirstOrDefault(p => p.id == entity.id && p.userId == entity.userId);
                    if (payWith != null)
                    {
                        // A request already in 提现成功 can no longer be changed.
                        if (payWith.state == (int)Configure.withState.提现成功)
                        {
                            statusCode = (int)StatusCodeEnum.订单已完成锁死無法操作;
                            info = StatusCodeEnum.订单已完成锁死無法操作.GetEnumText();
                        }
                        else if (payWith.state == (int)Configure.withState.驳回申请)
                        {
                            // A request already in 驳回申请 cannot be cancelled again. Because a
                            // successful cancel sets this state, a second call for the same
                            // request cannot refund twice.
                            statusCode = (int)StatusCodeEnum.订单申请被拒绝不能取消;
                            info = StatusCodeEnum.订单申请被拒绝不能取消.GetEnumText();
                        }
                        else
                        {
                            //取消提现：申请关闭，金额退回余额，记录台账
                            payWith.state = (int)Configure.withState.驳回申请;
                            // The request is closed before the balance is raised.
                            payWithBaseDao.Update(payWith);
                            // The refund is payWith.amt, the amount debited at creation, not the
                            // fee-reduced actAmt.
                            user.balance = user.balance + payWith.amt;
                            userBaseDao.Update(user);
                            // Records the refunded amount with the payPath sent by the caller and
                            // no payOrderNO.
                            var inOut = new Pay_InOutDetail();
                            inOut.userId = entity.userId;
                            inOut.amount = Convert.ToDecimal(payWith.amt);
                            inOut.tranType = (int)TranTypeEnum.Out;
                            inOut.tranDateTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            inOut.payPath = entity.payPath;
                            inOut.description = "提现";
                            baseDao.Insert(inOut);
                            // Success reports 取消成功 rather than OK.
                            statusCode = (int)StatusCodeEnum.取消成功;
                            info = StatusCodeEnum.取消成功.GetEnumText();
                        }
                    }
                    else
                    {
                        // No request with that id belongs to this user.
                        statusCode = (int)StatusCodeEnum.订单不存在;
                        info = StatusCodeEnum.订单不存在.GetEnumText();
                    }
                }
                else
                {
                    statusCode = (int)StatusCodeEnum.验证数据失败;
                    info = StatusCodeEnum.验证数据失败.GetEnumText();
                }
            }
            catch (Exception ex)
            {
                statusCode = (int)StatusCodeEnum.内部错误;
                info = StatusCodeEnum.内部错误.GetEnumText();
                LogHelper.ErrorLog(GetType(), ex);
            }
            finally
            {
                resultMsg.statusCode = statusCode;
                resultMsg.info = info;
            }
            return resultMsg;
        }

        //确认收货
        [HttpPost]
        public Model.ResultData ConfirmGoods(ConfirmGoodsQuery entity)
        {
            // Marks an order as received when it belongs to the given user and is in 已发货.
            Model.ResultData resultMsg = new Model.ResultData();
            int statusCode = (int)StatusCodeEnum.OK;
            string info = StatusCodeEnum.OK.GetEnumText();
            try
            {
                // An unknown userId returns 验证数据失败 before the order is looked up.
                var user = db.Sys_Users.FirstOrDefault(u => u.id == entity.userId);
                if (user != null)
                {
                    //只能确认本人已发货的订单
                    var order = db.Order_Order.FirstOrDefault(o => o.id == entity.orderId && o.usersId == entity.userId && o.orderState == (int)OrderStateEnum.已发货);
                    if (order != null)
                    {
                        // Completion sets the state to 已完成 and records the sign time as a
                        // formatted string.
                        order.orderState = (int)OrderStateEnum.已完成;
                        order.signDateTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    var falg = orderBaseDao.Update(order);
                    if (falg)
                    {
                        statusCode = (int)StatusCodeEnum.OK;
                        info = StatusCodeEnum.OK.GetEnumText();
                    }
                    else
                    {
                        statusCode = (int)StatusCodeEnum.更新数据失败;
                        info = StatusCodeEnum.更新数据失败.GetEnumText();
                    }
                }
                else
                {
                    statusCode = (int)StatusCodeEnum.验证数据失败;
                    info = StatusCodeEnum.验证数据失败.GetEnumText();
                }
            }
            catch (Exception ex)
            {
                statusCode = (int)StatusCodeEnum.内部错误;
                info = StatusCodeEnum.内部错误.GetEnumText();
                LogHelper.ErrorLog(GetType(), ex);
            }
            finally
            {
                resultMsg.statusCode = statusCode;
                resultMsg.info = info;
            }
            return resultMsg;
        }
        //更新用户收款信息
        [HttpPost]
        public Model.ResultData UpdateUserInfo(UserInfoQuery entity)
        {
            // Overwrites the user's payout details with the request values. Fields sent as null
            // replace the stored values with null.
            Model.ResultData resultMsg = new Model.ResultData();

            int statusCode = (int)StatusCodeEnum.OK;
            string info = StatusCodeEnum.OK.GetEnumText();
            try
            {
                // The user is located by openId; no match returns 验证数据失败.
                var user = db.Sys_Users.FirstOrDefault(u => u.openId == entity.openId);
                if (user != null)
                {
                    user.alipayAccount = entity.alipayAccount;
                    user.bankCardNo = entity.bankCardNo;
                    user.openingBank = entity.openingBank;
                    user.name = entity.name;
                    // The DAO's boolean result chooses between OK and 更新数据失败.
                    var falg = userBaseDao.Update(user);
                    if (falg)
                    {
                        statusCode = (int)StatusCodeEnum.OK;
                        info = StatusCodeEnum.OK.GetEnumText();
                    }
                    else
                    {
                        statusCode = (int)StatusCodeEnum.更新数据失败;
                        info = StatusCodeEnum.更新数据失败.GetEnumText();
                    }
                }
                else
                {
                    statusCode = (int)StatusCodeEnum.验证数据失败;
                    info = StatusCodeEnum.验证数据失败.GetEnumText();
                }
            }
            catch (Exception ex)
            {
                statusCode = (int)StatusCodeEnum.内部错误;
                info = StatusCodeEnum.内部错误.GetEnumText();
                LogHelper.ErrorLog(GetType(), ex);
            }
            finally
            {
                resultMsg.statusCode = statusCode;
                resultMsg.info = info;
            }
            return resultMsg;
        }

        //是否首次购买该身份
        [HttpPost]
        public Model.ResultObj<MyCenterResult> IsFirst(IsFirstQuery entity)
        {
            // Tells whether an order is the user's first paid order of its grade type. isFirst is
            // 2 when another order of the same orderType is in 已支付, 已发货 or 已完成, and otherwise 1
            // with the grade name. Only VIP-sale goods of the four grade types listed below
            // produce a body; other goods return OK with no body.
            Model.ResultObj<MyCenterResult> resultMsg = new Model.ResultObj<MyCenterResult>();
            int statusCode = (int)StatusCodeEnum.OK;
            string info = StatusCodeEnum.OK.GetEnumText();
            try
            {
                // Filled by at most one block below, since the goods have a single goodsType.
                var result = new MyCenterResult();
                var user = db.Sys_Users.FirstOrDefault(u => u.id == entity.userId);
                if (user != null)
                {
                    var order = db.Order_Order.FirstOrDefault(o => o.id == entity.orderId);
                    if (order != null)
                    {
                        var goods = db.Goods_Goods.FirstOrDefault(g => g.id == order.goodsId);
                        if (goods != null)
                        {
                            // The four blocks below differ only in the goods type they test.
                            if (goods.goodsType == (int)MyUserGradeEnum.VIP会员 && goods.saleType == (int)SaleTypeEnum.VIP)
                            {
                                // Order type and goods type share the same codes. The current
                                // order is excluded, so a user whose only matching order is this
                                // one gets isFirst 1.
                                if (db.Order_Order.FirstOrDefault(o => o.usersId == entity.userId && o.orderType == goods.goodsType
                                && (o.orderState == (int)OrderStateEnum.已支付 || o.orderState == (int)OrderStateEnum.已发货 || o.orderState == (int)OrderStateEnum.已完成) && o.id != entity.orderId) != null)
                                {
                                    result.isFirst = 2;
                                    resultMsg.body = result;
                                }
                                else
                                {
                                    result.isFirst = 1;
                                    // The name comes from Configure.userGrade. Enum.GetName
                                    // returns null when no member has this value.
                                    result.userGradeName = Enum.GetName(typeof(Configure.userGrade), goods.goodsType);
                                    resultMsg.body = result;
                                }
                            }
                            // Same check for 办事员 goods.
                            if (goods.goodsType == (int)MyUserGradeEnum.办事员 && goods.saleType == (int)SaleTypeEnum.VIP)
                            {
                                if (db.Order_Order.FirstOrDefault(o => o.usersId == entity.userId && o.orderType == goods.goodsType
                                && (o.orderState == (int)OrderStateEnum.已支付 || o.orderState == (int)OrderStateEnum.已发货 || o.orderState == (int)OrderStateEnum.已完成) && o.id != entity.orderId) != null)
                                {
                                    result.isFirst = 2;
                                    resultMsg.body = result;
                                }
                                else
                                {
                                    result.isFirst = 1;
                                    result.userGradeName = Enum.GetName(typeof(Configure.userGrade), goods.goodsType);
                                    resultMsg.body = result;
                                }
                            }
                            if (goods.goodsType == (int)MyUserGradeEnum.特色用户 && goods.saleType == (int)SaleTypeEnum.VIP)
                            {
                                if (db.Order_Order.FirstOrDefault(o => o.usersId == entity.userId && o.orderType == goods.goodsType
                                && (o.orderState == (int)OrderStateEnum.已支付 || o.orderState == (int)OrderStateEnum.已发货 || o.orderState == (int)OrderStateEnum.已完成) && o.id != entity.orderId) != null)
                                {
                                    result.isFirst = 2;
                                    resultMsg.body = result;
                                }
                                else
                                {
                                    result.isFirst = 1;
                                    result.userGradeName = Enum.GetName(typeof(Configure.userGrade), goods.goodsType);
                                    resultMsg.body = result;
                                }
                            }
                            if (goods.goodsType == (int)MyUserGradeEnum.开发者 && goods.saleType == (int)SaleTypeEnum.VIP)
                            {
                                if (db.Order_Order.FirstOrDefault(o => o.usersId == entity.userId && o.orderType == goods.goodsType
                                && (o.orderState == (int)OrderStateEnum.已支付 || o.orderState == (int)OrderStateEnum.已发货 || o.orderState == (int)OrderStateEnum.已完成) && o.id != entity.orderId) != null)
                                {
                                    result.isFirst = 2;
                                    resultMsg.body = result;
                                }
                                else
                                {
                                    result.isFirst = 1;
                                    result.userGradeName = Enum.GetName(typeof(Configure.userGrade), goods.goodsType);
                                    resultMsg.body = result;
                                }
                            }
                        }
                        else
                        {
                            // The order exists but its goodsId matches no goods.
                            statusCode = (int)StatusCodeEnum.商品不存在;
                            info = StatusCodeEnum.商品不存在.GetEnumText();
                        }
                    }
                    else
                    {
                        statusCode = (int)StatusCodeEnum.订单不存在;
                        info = StatusCodeEnum.订单不存在.GetEnumText();
                    }
                }
                else
                {
                    statusCode = (int)StatusCodeEnum.验证数据失败;
                    info = StatusCodeEnum.验证数据失败.GetEnumText();
                }
            }
            catch (Exception ex)
            {
                statusCode = (int)StatusCodeEnum.内部错误;
                info = StatusCodeEnum.内部错误.GetEnumText();
                LogHelper.ErrorLog(GetType(), ex);
            }
            finally
            {
                resultMsg.statusCode = statusCode;
                resultMsg.info = info;
            }
            return resultMsg;
        }
    }
}
