/*
 * Exposes HTTP POST endpoints that list, add, update, delete and fetch a user's delivery
 * addresses, and maintain which of a user's addresses carries the default flag. Every action
 * starts its status code and text at OK, overwrites them on a missing record or an exception, and
 * copies them onto the response in a finally block. Data goes through two paths: the
 * syvitiaEntities context for LINQ queries and raw SQL, and BaseDao for GetListBySql, insert,
 * update, delete and GetById. Marking an address default first resets the flag on all of the
 * user's addresses, and deleting the default address promotes another of that user's addresses.
 */
namespace syvitia.Controllers
{
    using Common;
    using Common.API;
    using Common.Define;
    using Model;
    using Models.QueryModel;
    using Models.ResultModel;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Web.Http;
    public class AddressController : ApiController
    {
        /// <summary>
        /// Generic DAO used for inserts, updates, deletes and id lookups of address rows; db below
        /// serves the LINQ queries and raw SQL, so one action may write through both.
        /// </summary>
        BaseDao<User_DeliveryAddress> baseDao = null;
        syvitiaEntities db = null;

        /// <summary>
        /// Both data paths are created with each controller instance rather than shared between
        /// instances.
        /// </summary>
        public AddressController()
        {
            baseDao = new BaseDao<User_DeliveryAddress>();
            db = new syvitiaEntities();
        }

        /// <summary>
        /// 用户——查询地址
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost]
        public ResultObj<AddressResult> GetAddress(GetUserIdAddressQuery entity)
        {
            ResultObj<AddressResult> msg = new ResultObj<AddressResult>();
            int code = (int)StatusCodeEnum.OK;
            string info = ((StatusCodeEnum)code).GetEnumText();
            // Each branch overwrites code and info, and the finally block copies them to msg, so
            // an exception is logged and reported as a status instead of propagating.
            try
            {
                #region
                // The user must exist; an unknown userId yields the empty-parameter status with no
                // body.
                var user = db.Sys_Users.FirstOrDefault(u => u.id == entity.userId);
                if (user != null)
                {
                    AddressResult result = new AddressResult();

                    // All of the user's addresses, ascending by isDefault, so where the default
                    // entry lands depends on how the default value compares numerically with the
                    // non-default one.
                    List<User_DeliveryAddress> addressList =
                        db.User_DeliveryAddress
                            .Where(c => c.userId == user.id)
                                .OrderBy(c => c.isDefault).ToList();
                    result.userDeliveryAddressList = addressList;
                    msg.body = result;
                }
                else
                {
                    code = (int)StatusCodeEnum.参数或数据为空;
                    info = StatusCodeEnum.参数或数据为空.GetEnumText();
                }
                #endregion
            }
            catch (Exception err)
            {
                code = (int)StatusCodeEnum.系统错误;
                info = StatusCodeEnum.系统错误.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), err);
            }
            finally
            {
                msg.statusCode = code;
                msg.info = info;
            }
            return msg;
        }

        /// <summary>
        /// 添加收获地址——用户
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost]
        public ResultData AddAddress(AddressQuery entity)
        {
            ResultData msg = new ResultData();
            int code = (int)StatusCodeEnum.OK;
            string info = ((StatusCodeEnum)code).GetEnumText();
            try
            {
                #region
                var user = db.Sys_Users.FirstOrDefault(u => u.id == entity.userId);
                if (user != null)
                {
                    // Loads the user's existing addresses only to decide whether this is the first
                    // one.
                    List<User_DeliveryAddress> addressList = baseDao.GetListBySql("select * from User_DeliveryAddress where userId=" + entity.userId);
                    User_DeliveryAddress add = new User_DeliveryAddress();
                    // The first address a user adds is default whatever isDefault the request
                    // carries; e.g. a user with no addresses who sends the non-default value still
                    // gets a default row.
                    if (addressList.Count == 0)
                    {
                        add.isDefault = (int)Configure.isDefault.默认;
                    }
                    else
                    {
                        // With existing addresses the requested flag is honoured: asking for
                        // default resets the others first, and any other value stores the
                        // non-default flag.
                        if (entity.isDefault == (int)Configure.isDefault.默认)
                        {
                            add.isDefault = (int)Configure.isDefault.默认;
                            //write default=2
                            db.Database.ExecuteSqlCommand("update User_DeliveryAddress set isDefault = 2  where userId=@userId", new SqlParameter("@userId", entity.userId));

                        }
                        else
                        {
                            add.isDefault = (int)Configure.isDefault.非默认;
                        }


                    }
                    // Only name, phone and address come from the request; prov, city and area are
                    // not set here.
                    add.name = entity.name;
                    add.phone = entity.phone;
                    add.userId = user.id;
                    add.address = entity.address;

                    // The reset above runs before this insert, so it does not touch the new row,
                    // which ends up as the user's default.
                    baseDao.Insert(add);

                }
                else
                {
                    code = (int)StatusCodeEnum.参数或数据为空;
                    info = StatusCodeEnum.参数或数据为空.GetEnumText();
                }
                #endregion
            }
            catch (Exception err)
            {
                code = (int)StatusCodeEnum.系统错误;
                info = StatusCodeEnum.系统错误.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), err);
            }
            finally
            {
                msg.statusCode = code;
                msg.info = info;
            }
            return msg;
        }

        /// <summary>
        /// 删除收获地址——用户
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost]
        public ResultData DeleteAddress(GetIdAddressQuery entity)
        {
            ResultData msg = new ResultData();
            int code = (int)StatusCodeEnum.OK;
            string info = ((StatusCodeEnum)code).GetEnumText();
            try
            {
                #region
                // Looked up by address id alone; a missing id reports the empty-result status.
                var address = db.User_DeliveryAddress.FirstOrDefault(p => p.id == entity.id);
                if (address != null)
                {
                    // Deleting the default address hands the flag to another of the user's
                    // addresses, so one stays default while any are left.
                    if (address.isDefault == (int)Configure.isDefault.默认)//默认地址
                    {
                        bool deleteresult = baseDao.Delete(address);

                        //update sql
                        string sql = "select top 1 * from User_DeliveryAddress where userId=@userId";
                        // Runs after the delete, so the removed row cannot be picked; with no
                        // ORDER BY, which remaining address becomes default is left to the
                        // database, and if none remain nothing is promoted.
                        var addresss = db.Database.SqlQuery<User_DeliveryAddress>(sql, new SqlParameter("@userId", address.userId)).FirstOrDefault();
                        if (addresss != null)
                        {

                            addresss.isDefault = (int)Configure.isDefault.默认;

                            baseDao.Update(addresss);
                        }
                        // The status reflects only the delete result, not whether a replacement
                        // default was found.
                        if (deleteresult)
                        {
                            code = (int)StatusCodeEnum.OK;
                            info = StatusCodeEnum.OK.GetEnumText();
                        }
                        else
                        {
                            code = (int)StatusCodeEnum.查询结果为空;
                            info = StatusCodeEnum.查询结果为空.GetEnumText();
                        }
                    }
                    else
                    {
                        bool deleteresult = baseDao.Delete(address);
                        if (deleteresult)
                        {
                            code = (int)StatusCodeEnum.OK;
                            info = StatusCodeEnum.OK.GetEnumText();
                        }
                        else
                        {
                            code = (int)StatusCodeEnum.查询结果为空;
                            info = StatusCodeEnum.查询结果为空.GetEnumText();
                        }
                    }

                }
                else
                {
                    code = (int)StatusCodeEnum.查询结果为空;
                    info = StatusCodeEnum.查询结果为空.GetEnumText();
                }
                #endregion
            }
            catch (Exception err)
            {
                code = (int)StatusCodeEnum.系统错误;
                info = StatusCodeEnum.系统错误.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), err);
            }
            finally
            {
                msg.statusCode = code;
                msg.info = info;
            }
            return msg;
        }

        /// <summary>
        /// 修改收获地址——用户
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost]
        public ResultData UpdateAddress(EditAddressQuery entity)
        {
            ResultData msg = new ResultData();
            int code = (int)StatusCodeEnum.OK;
            string info = ((StatusCodeEnum)code).GetEnumText();
            try
            {
                #region
                // Matching both id and userId means an address belonging to another user is
                // reported as not found rather than edited.
                var address = db.User_DeliveryAddress.FirstOrDefault(p => p.id == entity.id && p.userId == entity.userId);
                if (address == null)
                {
                    code = (int)StatusCodeEnum.查询结果为空;
                    info = StatusCodeEnum.查询结果为空.GetEnumText();
                    // Returning inside try still runs the finally block, which copies the
                    // not-found status onto msg.
                    return msg;
                }
                // Requesting default resets all of the user's addresses in the database, then
                // flags this entity; the flag reaches the database through the Update below.
                if (entity.isDefault == (int)Configure.isDefault.默认)
                {
                    db.Database.ExecuteSqlCommand("update User_DeliveryAddress set isDefault = 2  where userId=@userId", new SqlParameter("@userId", entity.userId));
                    address.isDefault = (int)Configure.isDefault.默认;

                }
                else
                {
                    // Any other requested value cannot clear an existing default: e.g. sending the
                    // non-default value for the current default address leaves it default, while a
                    // non-default address stays non-default.
                    if (address.isDefault == (int)Configure.isDefault.默认)
                    {
                        address.isDefault = (int)Configure.isDefault.默认;
                    }
                    else
                    {
                        address.isDefault = (int)Configure.isDefault.非默认;
                    }


                }
                // Only name, phone, address and userId are taken from the request; prov, city and
                // area keep their stored values.
                address.name = entity.name;
                address.phone = entity.phone;
                address.address = entity.address;
                address.userId = entity.userId;
                baseDao.Update(address);
                #endregion
            }
            catch (Exception err)
            {
                code = (int)StatusCodeEnum.系统错误;
                info = StatusCodeEnum.系统错误.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), err);
            }
            finally
            {
                msg.statusCode = code;
                msg.info = info;
            }
            return msg;
        }

        /// <summary>
        /// 用户——查询默认地址
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        [HttpPost]
        public ResultObj<AddressResult> GetDefaultAddress(GetUserIdDefaultAddressQuery entity)
        {
            ResultObj<AddressResult> msg = new ResultObj<AddressResult>();
            int code = (int)StatusCodeEnum.OK;
            string info = ((StatusCodeEnum)code).GetEnumText();
            try
            {
                #region
                var user = db.Sys_Users.FirstOrDefault(u => u.id == entity.userId);
                if (user != null)
                {
                    AddressResult result = new AddressResult();

                    // Filters to rows carrying the default flag and returns them as a list, so
                    // zero or several matches pass through unchanged.
                    List<User_DeliveryAddress> addressList =
                        db.User_DeliveryAddress
                            .Where(c => c.userId == user.id && c.isDefault == (int)Configure.isDefault.默认)
                                .OrderBy(c => c.isDefault).ToList();
                    result.userDeliveryAddressList = addressList;
                    msg.body = result;
                }
                else
                {
                    code = (int)StatusCodeEnum.参数或数据为空;
                    info = StatusCodeEnum.参数或数据为空.GetEnumText();
                }
                #endregion
            }
            catch (Exception err)
            {
                code = (int)StatusCodeEnum.系统错误;
                info = StatusCodeEnum.系统错误.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), err);
            }
            finally
            {
                msg.statusCode = code;
                msg.info = info;
            }
            return msg;
        }

        [HttpPost]
        public ResultObj<GetAddressResult> GetAddressById(GetIdAddressQuery entity)
        {
            ResultObj<GetAddressResult> msg = new ResultObj<GetAddressResult>();
            int code = (int)StatusCodeEnum.OK;
            string info = ((StatusCodeEnum)code).GetEnumText();
            try
            {
                // Fetches the row by id through the DAO.
                User_DeliveryAddress address = baseDao.GetById(entity.id);
                // When no row matches, body stays null and the status stays OK, since no branch
                // here sets a not-found code.
                if (address != null)
                {
                    // Copies the stored fields, including prov, city and area, converting userId
                    // and isDefault to int.
                    GetAddressResult result = new GetAddressResult
                    {
                        userId = Convert.ToInt32(address.userId),
                        name = address.name,
                        phone = address.phone,
                        prov = address.prov,
                        city = address.city,
                        area = address.area,
                        address = address.address,
                        isDefault = Convert.ToInt32(address.isDefault),

                    };
                    msg.body = result;
                }

            }
            catch (Exception err)
            {
                code = (int)StatusCodeEnum.系统错误;
                info = StatusCodeEnum.系统错误.GetEnumText();
                LogHelper.ErrorLog(this.GetType(), err);
            }
            finally
            {
                msg.statusCode = code;
                msg.info = info;
            }
            return msg;
        }

    }
}
