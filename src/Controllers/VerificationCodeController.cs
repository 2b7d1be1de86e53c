/*
 * Handles one-time SMS verification codes and the user's pay password. SendVerificationCode limits
 * codes per user per calendar day to Sys_BaseSet.maxCodeCount, texts a fresh four-digit code and
 * stores it with its send time. VerificationCode later takes the newest code of the current day,
 * voids it, and on a match stores the encrypted new pay password and optionally a phone number.
 * UpdatePassWord changes the pay password without a code by checking the old one. All actions
 * start at OK, overwrite the status on each failure, log and map exceptions to
 * InternalServerError, and write code and text in finally.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Http;

using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Transactions;
using System.Security.Cryptography;
using Model;
using Common;
using Common.API;
using Common.Define;
using syvitia.Models.ResultModel;
using syvitia.Models.QueryModel;




namespace syvitia.Controllers
{
    public class VerificationCodeController : ApiController
    {

        /// <summary>
        /// Writes verification-code rows; userBaseDao writes user rows, while db serves all reads.
        /// </summary>
        private BaseDao<Sys_VerificationCode> baseDao = null;
        private BaseDao<Sys_Users> userBaseDao = null;

        private syvitiaEntities db = null;

        public VerificationCodeController()
        {
            baseDao = new BaseDao<Sys_VerificationCode>();
            userBaseDao = new BaseDao<Sys_Users>();
            db = new syvitiaEntities();
        }

        /// <summary>
        ///修改支付密码
        ///userId 用户ID
        ///code  验证码
        /// </summary>
        [HttpPost]
        public ResultData VerificationCode(VerificationCodeQuery entity)
        {
            ResultData rst = new ResultData();

            int statuscode = (int)StatusCodeEnum.OK;
            string statustext = StatusCodeEnum.OK.GetEnumText();
            try
            {
                Sys_Users user = db.Sys_Users.FirstOrDefault(u => u.id == entity.userId);
                if (user != null)
                {
                    // DateDiff(day, …)=0 keeps only codes whose codeTime falls on the database
                    // server's current calendar day, so a code sent just before midnight stops
                    // matching after it; top 1 with codeTime desc picks the most recent one.
                    string sqlCode = "select top 1 * from Sys_VerificationCode where DateDiff(day,codeTime,getdate())=0 and userId=@p0 order by codeTime desc";
                    Sys_VerificationCode vCode = db.Database.SqlQuery<Sys_VerificationCode>(sqlCode, entity.userId).FirstOrDefault<Sys_VerificationCode>();
                    if (vCode != null)
                    {
                        //验证码只能校验一次，对错都作废
                        string sentCode = vCode.code;
                        // Setting code to null and saving it before the comparison is what voids
                        // it: a retry with the same code then reads null and falls to codewrong.
                        vCode.code = null;
                        baseDao.Update(vCode);
                        // The null check means a voided code never matches, even when the caller
                        // sends null as the code.
                        if (sentCode != null && sentCode == entity.code)
                        {
                            // The pay password is stored encrypted, and the same encryption of the
                            // input is returned in body on success.
                            user.payPassword = EncryPassword.Encrypt(entity.payPassword);
                            // Supplying a phone also stores it on the user and sets state to
                            // Configure.userState.已注册.
                            if (entity.phone != null)
                            {
                                user.phone = entity.phone;
                                user.state = (int)Configure.userState.已注册;
                            }
                            bool result = userBaseDao.Update(user);
                            if (result == true)
                            {
                                statuscode = (int)StatusCodeEnum.OK;
                                statustext = StatusCodeEnum.OK.GetEnumText();
                                rst.body = EncryPassword.Encrypt(entity.payPassword);
                            }
                            else
                            {
                                statuscode = (int)StatusCodeEnum.ModifyFailed;
                                statustext = StatusCodeEnum.ModifyFailed.GetEnumText();
                            }
                        }
                        else
                        {
                            statuscode = (int)StatusCodeEnum.codewrong;
                            statustext = StatusCodeEnum.codewrong.GetEnumText();
                        }
                    }
                    else
                    {
                        // No code sent today is reported the same way as a wrong code.
                        statuscode = (int)StatusCodeEnum.codewrong;
                        statustext = StatusCodeEnum.codewrong.GetEnumText();
                    }
                }
                else
                {
                    statuscode = (int)StatusCodeEnum.UserNotExist;
                    statustext = StatusCodeEnum.UserNotExist.GetEnumText();
                }
            }
            catch (Exception e)
            {
                statuscode = (int)StatusCodeEnum.InternalServerError;
                statustext = StatusCodeEnum.InternalServerError.GetEnumText();
                LogHelper.ErrorLog(GetType(), e);
            }
            finally
            {
                rst.statusCode = statuscode;
                rst.info = statustext;
            }

            return rst;
        }


        /// <summary>
        ///发送验证码
        ///userId 用户ID
        ///phone  手机号码
        /// </summary>
        [HttpPost]
        public ResultData SendVerificationCode(SendVerificationCodeQuery entity)
        {
            ResultData rst = new ResultData();

            int statuscode = (int)StatusCodeEnum.OK;
            string statustext = StatusCodeEnum.OK.GetEnumText();

            try
            {
                // Only the first Sys_BaseSet row is read; without one, no code is sent and
                // NotFindBaseSet is returned.
                string sqlBaseSet = "select top 1 * from Sys_BaseSet";
                Sys_BaseSet baseSet = db.Database.SqlQuery<Sys_BaseSet>(sqlBaseSet).FirstOrDefault<Sys_BaseSet>();//获取基础配置
                if (baseSet != null)
                {
                    string sqlNum = "select count(*) from Sys_VerificationCode where DateDiff(day,codeTime,getdate())=0 and userId=@p0";
                    // Counts every code row stored for this user today, whether voided or not, so
                    // verification attempts do not free up a slot.
                    int countNum = db.Database.SqlQuery<int>(sqlNum, entity.userId).FirstOrDefault<int>();//获取用户今天验证码次数
                    // Strict less-than: with maxCodeCount 5, a user with 4 codes today gets a
                    // fifth, and the next request returns FullVerificationCode.
                    if (countNum < baseSet.maxCodeCount)
                    {
                        string code = GenerateRandomNumber();
                        //已有手机号的用户，验证码只发到该手机
                        Sys_Users user = db.Sys_Users.FirstOrDefault(u => u.id == entity.userId);
                        // The SMS goes out before the row is stored, so if Insert then fails, the
                        // user has received a code that has no stored row.
                        SendSmsHelper.sendSms("示例商城",
                        "SMS_TEMPLATE_CODE", user != null && !string.IsNullOrEmpty(user.phone) ? user.phone : entity.phone, code);

                        Sys_VerificationCode verificationcode = new Sys_VerificationCode();
                        verificationcode.userId = entity.userId;
                        verificationcode.code = code;
                        // codeTime is written as local time in a year-first, zero-padded text
                        // form; both DateDiff queries compare this value against getdate().
                        verificationcode.codeTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        // A false Insert gives FailedVerificationCode; success uses the codeok
                        // status rather than OK.
                        bool result = baseDao.Insert(verificationcode);
                        if (result == true)
                        {
                            statuscode = (int)StatusCodeEnum.codeok;
                            statustext = StatusCodeEnum.codeok.GetEnumText();
                        }
                        else
                        {
                            statuscode = (int)StatusCodeEnum.FailedVerificationCode;
                            statustext = StatusCodeEnum.FailedVerificationCode.GetEnumText();
                        }
                    }
                    else
                    {
                        statuscode = (int)StatusCodeEnum.FullVerificationCode;
                        statustext = StatusCodeEnum.FullVerificationCode.GetEnumText();
                    }
                }
                else
                {
                    statuscode = (int)StatusCodeEnum.NotFindBaseSet;
                    statustext = StatusCodeEnum.NotFindBaseSet.GetEnumText();
                }

            }
            catch (Exception e)
            {
                statuscode = (int)StatusCodeEnum.InternalServerError;
                statustext = StatusCodeEnum.InternalServerError.GetEnumText();
                LogHelper.ErrorLog(GetType(), e);
            }
            finally
            {
                rst.statusCode = statuscode;
                rst.info = statustext;
            }

            return rst;
        }

        /// <summary>
        ///忘记支付密码
        ///userId 用户ID
        ///payPassword  支付密码
        ///newPassword  新密码
        /// </summary>
        [HttpPost]
        public ResultData UpdatePassWord(UpdatePassWordQuery entity)
        {
            ResultData rst = new ResultData();

            int statuscode = (int)StatusCodeEnum.OK;
            string statustext = StatusCodeEnum.OK.GetEnumText();
            try
            {
                Sys_Users user = db.Sys_Users.FirstOrDefault(u => u.id == entity.userId);
                if (user != null)
                {

                    // An empty stored pay password always fails here, so this path cannot set a
                    // first pay password; the plain input is compared with the decrypted stored
                    // value.
                    if (!string.IsNullOrEmpty(user.payPassword) && entity.payPassword == EncryPassword.Decrypt(user.payPassword))
                    {
                        user.payPassword = EncryPassword.Encrypt(entity.newPassword);
                        bool result = userBaseDao.Update(user);
                        if (result == true)
                        {
                            statuscode = (int)StatusCodeEnum.OK;
                            statustext = StatusCodeEnum.OK.GetEnumText();
                        }
                        else
                        {
                            statuscode = (int)StatusCodeEnum.ModifyFailed;
                            statustext = StatusCodeEnum.ModifyFailed.GetEnumText();
                        }
                    }
                    else
                    {
                        statuscode = (int)StatusCodeEnum.PasswordWrong;
                        statustext = StatusCodeEnum.PasswordWrong.GetEnumText();
                    }


                }
                else
                {
                    statuscode = (int)StatusCodeEnum.UserNotExist;
                    statustext = StatusCodeEnum.UserNotExist.GetEnumText();
                }
            }
            catch (Exception e)
            {
                statuscode = (int)StatusCodeEnum.InternalServerError;
                statustext = StatusCodeEnum.InternalServerError.GetEnumText();
                LogHelper.ErrorLog(GetType(), e);
            }
            finally
            {
                rst.statusCode = statuscode;
                rst.info = statustext;
            }
            return rst;
        }

        /// <summary>Generate random four digits</summary>
        /// <returns>String of four digits</returns>
        private static string GenerateRandomNumber()
        {
            // The four digits from NextDigit are appended in order, so leading zeros are kept:
            // draws of 0, 4, 0, 9 give the string 0409, and the result is always four characters.
            string result = "";
            using (RandomNumberGenerator ran = RandomNumberGenerator.Create())
            {
                int RandKey1 = NextDigit(ran);
                int RandKey2 = NextDigit(ran);
                int RandKey3 = NextDigit(ran);
                int RandKey4 = NextDigit(ran);
                int[] RanArray = { RandKey1, RandKey2, RandKey3, RandKey4 };
                for (int i = 0; i < RanArray.Length; i++)
                {
                    result = result + RanArray[i].ToString();
                }
            }
            return result;
        }

        /// <summary>
        /// Draws one evenly distributed digit from the cryptographic generator by rejection
        /// sampling. Bytes 250 to 255 are redrawn, and each accepted value 0 to 249 maps by modulo
        /// 10, so every digit has exactly 25 byte values behind it. For example, byte 137 gives 7,
        /// and byte 252 is discarded.
        /// </summary>
        private static int NextDigit(RandomNumberGenerator ran)
        {
            byte[] buffer = new byte[1];
            do
            {
                ran.GetBytes(buffer);
            }
            while (buffer[0] >= 250);
            return buffer[0] % 10;
        }
    }
}
