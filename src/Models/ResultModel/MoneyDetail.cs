/*
 * Holds a user's fund figures and a list of transactions for result output. Each MoneyDetail turns
 * its numeric tranType into display text through the tradeType enum: the type's name and a signed
 * amount string. Both derived properties are computed on every read, and their empty setters
 * discard anything assigned.
 */
using System;
using System.Collections.Generic;
using System.Web;


namespace syvitia.Models.ResultModel
{
    /// <summary>
    /// 用户资金参数
    /// </summary>
    public class UserMoneyResult
    {
        public int userId {get;set;}
        public decimal balances { get; set; }
         
        public decimal allAmount { get; set; }
        public decimal lastAmount { get; set; }
        public List<MoneyDetail> moneyList { get; set; }
    }


    public class MoneyDetail
    {
        public decimal amount { get; set; }
        public string tranDateTime { get; set; }

        public int tranType { get; set; }
        public string tradeTypes
        {
            get
            {
                // Enum.GetName gives the matching member name, or null when tranType matches no
                // member.
                return Enum.GetName(typeof(Common.Define.Configure.tradeType), tranType);
            }
            set { }
        }
        public string amounts
        {
            get { 
              // c_user and fr_user get a "- " prefix, while t_user, to_user and t_admin get "+ ".
              // Any other type returns an empty string. For example, tranType t_user with amount 5
              // gives "+ 5".
              string value="";
              if (tranType == (int)Common.Define.Configure.tradeType.c_user)//通过银行卡转账
              {
                    value = value + "- " + amount;
              }
              else if (tranType == (int)Common.Define.Configure.tradeType.t_user)//推广用户转账
              {
                  value = value + "+ " + amount;
              }
              else if (tranType == (int)Common.Define.Configure.tradeType.fr_user)//朋友转账
              {
                  value = value + "- " + amount;
              }
              else if (tranType == (int)Common.Define.Configure.tradeType.to_user)//转账给用户
              {
                  value = value + "+ " + amount;
              }
              else if (tranType == (int)Common.Define.Configure.tradeType.t_admin)//管理员转账
              {
                  value = value + "+ " + amount;
              }
              return value;

            }
            set { }
        }
    }
}
