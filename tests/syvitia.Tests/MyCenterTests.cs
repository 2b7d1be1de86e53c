/*
 * Drives the MyCenter endpoints through Site.Api and checks the resulting rows in Sys_Users,
 * Order_Order, Pay_InOutDetail, Pay_With and User_Rela. Each test makes its own users and goods
 * through the helpers. Order has to run before Pay, because Pay sends the orderIds body that
 * CreateOrder returns. Commission and fee expectations are not fixed numbers: Set and Pct read the
 * current Sys_BaseSet row, so the asserts follow whatever rates are configured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Define;
using Newtonsoft.Json.Linq;
using Xunit;

namespace syvitia.Tests
{
    /// <summary>
    /// MyCenter actions as the mini-program calls them, and the rules they rest on:
    /// balance payment with grade upgrades, referral/channel commissions and ledger rows, referral
    /// records, withdrawals and their states, receipt confirmation, payee details, first purchase.
    /// Expectations are computed from Sys_BaseSet as it is at test time.
    /// </summary>
    public class MyCenterTests
    {
        /// <summary>
        /// The plain payment password: NewUser stores it encrypted and Pay sends it by default.
        /// </summary>
        private const string Pw = "246810";

        #region helpers
        private class User { public int Id; public string OpenId; }

        /// <summary>
        /// Creates a user, authorizes it by openId, then sets balance, payment password and grade
        /// directly. A null grade keeps the user's existing grade through coalesce. payPassword
        /// false stores a null password, which BalancePay answers with 1019.
        /// </summary>
        private static User NewUser(string grade = null, decimal balance = 0, bool payPassword = true)
        {
            string openId;
            int id = Site.NewUser(out openId);
            Site.Api("GetOpenId/Authorization", new { openId, nickName = "mc", phone = "13800000000" });
            Site.Exec("update Sys_Users set balance=@b, payPassword=@p, userGrade=coalesce(@g, userGrade) where id=@id",
                "@b", balance, "@p", payPassword ? EncryPassword.Encrypt(Pw) : null, "@g", grade, "@id", id);
            return new User { Id = id, OpenId = openId };
        }

        /// <summary>
        /// Inserts an on-shelf goods row and uses the value Site.Exec returns as its id. goodsType
        /// picks the rule being exercised: the tests use 10 for free-member goods, 20 for VIP
        /// goods, 30 to 50 for channel goods and 60 for the plain goods of the payment tests.
        /// </summary>
        private static int NewGoods(int goodsType, int saleType, decimal price, int num = 1)
        {
            return (int)Site.Exec("insert into Goods_Goods(title,goodsType,saleType,sellPrice,num,isShelves,sort) values('mc-test',@t,@s,@p,@n,10,0)",
                "@t", goodsType, "@s", saleType, "@p", price, "@n", num);
        }

        /// <summary>
        /// Takes pairs of goods id and quantity, so Order(u, g, 2, g, 1) makes two order lines; an
        /// odd argument count would index past the end. It returns CreateOrder's body, which Pay
        /// passes on as orderIds.
        /// </summary>
        private static string Order(User u, params int[] goodsIdAndNum)
        {
            var list = new List<object>();
            for (int i = 0; i < goodsIdAndNum.Length; i += 2)
                list.Add(new { goodsId = goodsIdAndNum[i], goodsNum = goodsIdAndNum[i + 1] });
            var r = Site.Api("Order/CreateOrder", new { userId = u.Id, goodsOrderList = list });
            Assert.Equal(200, (int)r["statusCode"]);
            return (string)r["body"];
        }

        /// <summary>
        /// Returns only the statusCode; callers check balances and rows themselves.
        /// </summary>
        private static int Pay(User u, string orderIds, string pw = Pw)
        {
            return (int)Site.Api("MyCenter/BalancePay", new { openId = u.OpenId, payPassword = pw, orderIds })["statusCode"];
        }

        private static int Share(User shared, User sharer, int goodsId)
        {
            return (int)Site.Api("MyCenter/MyShare", new { openId = shared.OpenId, pOpenId = sharer.OpenId, goodsId })["statusCode"];
        }

        /// <summary>
        /// Single throws unless the query returns exactly one row.
        /// </summary>
        private static Dictionary<string, object> Row(string sql, params object[] p) { return Site.Rows(sql, p).Single(); }
        private static decimal Balance(User u) { return (decimal)Site.Scalar("select balance from Sys_Users where id=@id", "@id", u.Id); }
        private static string Grade(User u) { return (string)Site.Scalar("select userGrade from Sys_Users where id=@id", "@id", u.Id); }
        /// <summary>
        /// Reads one rate column from the Sys_BaseSet row with the lowest id.
        /// </summary>
        private static decimal Set(string column) { return Convert.ToDecimal(Site.Scalar("select " + column + " from Sys_BaseSet order by id limit 1")); }
        /// <summary>
        /// Percentage of a price, rounded to cents: a price of 99 at a rate of 10 gives 9.90.
        /// </summary>
        private static decimal Pct(decimal price, string column) { return Math.Round(price * Set(column) / 100m, 2); }

        /// <summary>Commission ledger rows (提成, income, surplus) of a user, oldest first.</summary>
        private static decimal[] Commissions(User u)
        {
            // Keeps only rows with tranType 20 and payPath 30 under that description, which leaves
            // out the same user's payments and withdrawals. Ordering by id gives the order in
            // which the commissions were written.
            return Site.Rows("select amount from Pay_InOutDetail where userId=@id and description='提成' and tranType=20 and payPath=30 order by id", "@id", u.Id)
                .Select(r => (decimal)r["amount"]).ToArray();
        }
        #endregion

        [Fact]
        public void BalancePay_PaysTwoOrdersAndWritesLedger()
        {
            var u = NewUser(balance: 100m);
            int g = NewGoods(60, 10, 12.5m);
            // Two lines of the same goods, 2 × 12.5 and 1 × 12.5. The ledger below expects one row
            // per order, -25 and -12.5, which leaves 100 - 37.5 = 62.5.
            string ids = Order(u, g, 2, g, 1);
            Assert.Equal(200, Pay(u, ids));
            Assert.Equal(62.5m, Balance(u));
            var orders = Site.Rows("select * from Order_Order where usersId=@u order by id", "@u", u.Id);
            // orderState 20 and payPath 20 are what a balance payment writes; every order must
            // also carry a payment time.
            Assert.All(orders, o => { Assert.Equal(20, o["orderState"]); Assert.Equal(20, o["payPath"]); Assert.NotNull(o["payDateTime"]); });
            var ledger = Site.Rows("select amount,tranType,payPath,description from Pay_InOutDetail where userId=@u order by id", "@u", u.Id);
            Assert.Equal(new[] { -25m, -12.5m }, ledger.Select(r => (decimal)r["amount"]));
            Assert.All(ledger, r => { Assert.Equal(10, r["tranType"]); Assert.Equal(20, r["payPath"]); Assert.Equal("消费", r["description"]); });
        }

        [Fact]
        public void BalancePay_RefusesWithoutOrWithWrongPasswordAndStopsAtLowBalance()
        {
            int g = NewGoods(60, 10, 30m);
            var noPw = NewUser(balance: 100m, payPassword: false);
            // A user with no payment password gets 1019, and the last two asserts show nothing was
            // charged or paid.
            Assert.Equal(1019, Pay(noPw, Order(noPw, g, 1)));
            var u = NewUser(balance: 40m);
            string ids = Order(u, g, 1, g, 1);
            // A wrong password gives 1018 and leaves the balance at 40.
            Assert.Equal(1018, Pay(u, ids, "000000"));
            Assert.Equal(40m, Balance(u));
            // the first order is paid, the second finds the balance too low and stays unpaid
            Assert.Equal(1020, Pay(u, ids));
            // 40 - 30 = 10 after the first order, which is not enough for the second order's 30.
            Assert.Equal(10m, Balance(u));
            // The second order keeps the unpaid state 10.
            Assert.Equal(new object[] { 20, 10 }, Site.Rows("select orderState from Order_Order where usersId=@u order by id", "@u", u.Id).Select(r => r["orderState"]));
            Assert.Equal(10, Site.Scalar("select orderState from Order_Order where usersId=@u", "@u", noPw.Id));
            Assert.Equal(100m, Balance(noPw));
        }

        [Fact]
        public void BalancePay_RefusesPaidAndOthersOrders()
        {
            int g = NewGoods(60, 10, 10m);
            var u = NewUser(balance: 100m);
            var other = NewUser(balance: 100m);
            string id = Order(u, g, 1);
            Assert.Equal(200, Pay(u, id));
            // Paying an already paid order must fail.
            Assert.NotEqual(200, Pay(u, id));
            // The order belongs to u, so other cannot pay it even though other has enough balance.
            Assert.NotEqual(200, Pay(other, Order(u, g, 1)));
            Assert.Equal(90m, Balance(u));
            Assert.Equal(100m, Balance(other));
            // Exactly one ledger row across both users: the single successful payment.
            Assert.Equal(1L, Site.Scalar("select count(*) from Pay_InOutDetail where userId in (@u,@o)", "@u", u.Id, "@o", other.Id));
        }

        [Fact]
        public void BalancePay_ParallelPaymentsAndWithdrawalsDeductEachOnce()
        {
            int g = NewGoods(60, 10, 10m);
            var u = NewUser(balance: 50m);
            // Four unpaid orders of 10 against a balance of 50, then all paid at once.
            string[] ids = Enumerable.Range(0, 4).Select(i => Order(u, g, 1)).ToArray();
            System.Threading.Tasks.Parallel.ForEach(ids, id => Pay(u, id));
            long paid = Convert.ToInt64(Site.Scalar("select count(*) from Order_Order where usersId=@u and orderState=20", "@u", u.Id));
            // How many payments succeed is not fixed. What is checked is that the balance drops by
            // exactly 10 per paid order, so no payment is charged twice or lost.
            Assert.Equal(50m - 10m * paid, Balance(u));

            var w = NewUser(balance: 50m);
            // Four withdrawals of 20 against 50: one or two may succeed, and each must take
            // exactly 20 from the balance.
            System.Threading.Tasks.Parallel.For(0, 4, i => Site.Api("MyCenter/CreateWithdraw", new { userId = w.Id, amt = 20m }));
            long withdrawn = Convert.ToInt64(Site.Scalar("select count(*) from Pay_With where userId=@u", "@u", w.Id));
            Assert.InRange(withdrawn, 1, 2);
            Assert.Equal(50m - 20m * withdrawn, Balance(w));
        }

        [Fact]
        public void BalancePay_MemberGoodsForAGradeOutsideTheRules_PaidWithoutCommission()
        {
            // Grade 30 buying VIP goods (type 20): the order is still paid and charged like any
            // other.
            var u = NewUser("30", 100m);
            string id = Order(u, NewGoods(20, 20, 10m), 1);
            Assert.Equal(200, Pay(u, id));
            Assert.Equal(90m, Balance(u));
            Assert.Equal(20, Site.Scalar("select orderState from Order_Order where id=@id", "@id", int.Parse(id)));
        }

        [Fact]
        public void BalancePay_FailingMidwayRollsBackEarlierOrders()
        {
            var u = NewUser(balance: 100m);
            string id = Order(u, NewGoods(60, 10, 20m), 1);
            // The second id, int.MaxValue, is expected to match no order. The call fails with 500,
            // and the valid first order must be rolled back: balance unchanged, state still 10, no
            // ledger row.
            Assert.Equal(500, Pay(u, id + ",2147483647"));
            Assert.Equal(100m, Balance(u));
            Assert.Equal(10, Site.Scalar("select orderState from Order_Order where id=@id", "@id", int.Parse(id)));
            Assert.Equal(0L, Site.Scalar("select count(*) from Pay_InOutDetail where userId=@u", "@u", u.Id));
        }

        [Fact]
        public void BalancePay_MemberGoods_UpgradesToVipAndPaysDirectAndIndirectReferrers()
        {
            int free = NewGoods(10, 20, 9.9m, 2), vip = NewGoods(20, 20, 99m);
            var a = NewUser("20");
            var b = NewUser();
            // a starts at grade 20 and can share; b is referred by a and then made VIP so it can
            // share in turn.
            Assert.Equal(200, Share(b, a, free));
            Site.Exec("update Sys_Users set userGrade='20' where id=@id", "@id", b.Id);
            var c = NewUser(balance: 500m);
            // c is b's direct referee and a's indirect one.
            Assert.Equal(200, Share(c, b, free));

            // free member buys free-member goods: both referrers get recommendGoods per piece
            Pay(c, Order(c, free, 3));
            // The expected amount for each referrer is recommendGoods × 3 × 2, e.g. a rate of 1
            // gives 6 to b and 6 to a.
            decimal goods = Set("recommendGoods") * 3 * 2;
            // then VIP goods: grade 10 -> 20; b has no other VIP referee -> recommendOfficeFirst %, a gets recommendOfficeRepeat
            Pay(c, Order(c, vip, 1));
            Assert.Equal("20", Grade(c));
            Assert.Equal(new[] { goods, Pct(99m, "recommendOfficeFirst") }, Commissions(b));
            Assert.Equal(new[] { goods, Set("recommendOfficeRepeat") }, Commissions(a));

            // another referee of b upgrading while c is VIP: recommendOffice %
            var d = NewUser(balance: 500m);
            Share(d, b, vip);
            Pay(d, Order(d, vip, 1));
            // a VIP buying member goods again: recommendOfficeRepeat per piece to both
            Pay(c, Order(c, free, 1));
            // The same doubling for one piece: a repeat rate of 3 gives 6 to each referrer.
            decimal repeat = Set("recommendOfficeRepeat") * 2;
            Assert.Equal(new[] { goods, Pct(99m, "recommendOfficeFirst"), Pct(99m, "recommendOffice"), repeat }, Commissions(b));
            // b started with a zero balance, so its balance equals the sum of its commissions.
            Assert.Equal(Commissions(b).Sum(), Balance(b));
            Assert.Equal(new[] { goods, Set("recommendOfficeRepeat"), Set("recommendOfficeRepeat"), repeat }, Commissions(a));
            // c paid 3 × 9.9 = 29.7, then 99, then 9.9 out of its 500.
            Assert.Equal(500m - 29.7m - 99m - 9.9m, Balance(c));
        }

        [Fact]
        public void BalancePay_ChannelGoods_UpgradesChannelGradeAndPaysChannelCommissions()
        {
            int ch30 = NewGoods(30, 20, 300m), ch40 = NewGoods(40, 20, 400m);
            // Grades are stored as the member grade and the channel grade joined by '|', e.g.
            // '20|50'; a member-only grade such as '20' has no channel part.
            var w = NewUser("20|50");
            var x = NewUser("20");
            // w refers x, and x then gets channel grade 30 so it can refer y; y starts at member
            // grade 20 with 5000 to spend.
            Share(x, w, ch30);
            Site.Exec("update Sys_Users set userGrade='20|30' where id=@id", "@id", x.Id);
            var y = NewUser("20", 5000m);
            Share(y, x, ch30);

            Pay(y, Order(y, ch30, 1));  // first channel grade 30, referrer's 30 >= 30: recommendChannelFirst %
            Assert.Equal("20|30", Grade(y));
            Pay(y, Order(y, ch40, 1));  // upgrade to 40, referrer's 30 < 40: recommendHighChannelFirst %
            Assert.Equal("20|40", Grade(y));
            Pay(y, Order(y, ch30, 2));  // below own grade: repeat purchase, recommendChannelCommissionRepeat per piece
            Assert.Equal("20|40", Grade(y));
            // Two pieces at the repeat rate: a rate of 5 gives 10, expected for both x and w.
            decimal rep = Set("recommendChannelCommissionRepeat") * 2;
            Assert.Equal(new[] { Pct(300m, "recommendChannelFirst"), Pct(400m, "recommendHighChannelFirst"), rep }, Commissions(x));
            // w, the indirect referrer, expects recommendChannelCommission for each of y's two
            // grade purchases, whichever grade it is.
            Assert.Equal(new[] { Set("recommendChannelCommission"), Set("recommendChannelCommission"), rep }, Commissions(w));

            // x already has a channel referee (y): the next referee's first channel grade gives recommendChannel %
            var z = NewUser("20", 5000m);
            Share(z, x, ch30);
            Pay(z, Order(z, ch30, 1));
            // z's purchase is x's newest commission row.
            Assert.Equal(Pct(300m, "recommendChannel"), Commissions(x).Last());
            // x started with a zero balance, so its balance is the sum of its commissions.
            Assert.Equal(Commissions(x).Sum(), Balance(x));
        }

        [Fact]
        public void MyShare_RecordsDirectAndIndirectReferrals()
        {
            int free = NewGoods(10, 20, 1m), ch = NewGoods(30, 20, 1m);
            var a = NewUser("20");
            var b = NewUser();
            // Sharing with oneself is refused with 1021.
            Assert.Equal(1021, Share(b, b, free));
            Assert.Equal(200, Share(b, a, free));
            Site.Exec("update Sys_Users set userGrade='20' where id=@id", "@id", b.Id);
            var c = NewUser();
            Assert.Equal(200, Share(c, b, free));
            Share(c, a, free);            // already referred: nothing new
            var notVip = NewUser();
            Share(NewUser(), notVip, free); // sharer must be VIP
            Share(notVip, b, ch);         // channel goods: sharer must hold a channel grade
            // Lists a user's User_Rela rows as pOpenId,type,level joined by ';', oldest first. In
            // the asserts, type 10 comes from member goods and 20 from channel goods, and level 10
            // marks the direct referrer and 20 the indirect one.
            Func<User, string> rows = u => string.Join(";", Site.Rows("select pOpenId,type,level from User_Rela where openId=@o order by id", "@o", u.OpenId)
                .Select(r => r["pOpenId"] + "," + r["type"] + "," + r["level"]));
            Assert.Equal(a.OpenId + ",10,10", rows(b));
            Assert.Equal(b.OpenId + ",10,10;" + a.OpenId + ",10,20", rows(c));
            // Neither refused share left a row naming notVip.
            Assert.Equal(0L, Site.Scalar("select count(*) from User_Rela where pOpenId=@p or openId=@p", "@p", notVip.OpenId));

            // Once both hold channel grades, the same pair of shares adds type 20 rows, direct and
            // indirect, after the member rows.
            Site.Exec("update Sys_Users set userGrade='20|30' where id in (@a,@b)", "@a", a.Id, "@b", b.Id);
            Share(b, a, ch);
            Share(c, b, ch);
            Assert.Equal(b.OpenId + ",10,10;" + a.OpenId + ",10,20;" + b.OpenId + ",20,10;" + a.OpenId + ",20,20", rows(c));
        }

        [Fact]
        public void CreateWithdraw_KeepsMinimumAndChargesServiceFee()
        {
            var u = NewUser(balance: 50m);
            decimal min = Set("withMinPrice"), charge = Set("withServiceCharge");
            // 50.01 is more than the balance of 50, giving 1020.
            Assert.Equal(1020, (int)Site.Api("MyCenter/CreateWithdraw", new { userId = u.Id, amt = 50.01m })["statusCode"]);
            // Checked only when a minimum is set, since otherwise min - 0.01 would be negative.
            if (min > 0)
                Assert.Equal(1022, (int)Site.Api("MyCenter/CreateWithdraw", new { userId = u.Id, amt = min - 0.01m })["statusCode"]);
            decimal amt = Math.Max(min, 20m);
            Assert.Equal(200, (int)Site.Api("MyCenter/CreateWithdraw", new { userId = u.Id, amt, remark = "r", withDrawWay = 2 })["statusCode"]);
            Assert.Equal(50m - amt, Balance(u));
            var w = Row("select * from Pay_With where userId=@u", "@u", u.Id);
            Assert.Equal(amt, w["amt"]);
            // actAmt is the amount less the service-charge percentage: 20 at a charge of 2 gives
            // 19.60.
            Assert.Equal(Math.Round(amt * (1 - charge / 100m), 2), w["actAmt"]);
            // A new withdrawal starts in state 10, the only state in which WithdrawResult cancels
            // it.
            Assert.Equal(10, w["state"]);
            Assert.Equal(2, w["withDrawWay"]);
            var l = Row("select * from Pay_InOutDetail where userId=@u", "@u", u.Id);
            Assert.Equal(-amt, l["amount"]);
            // tranType 30 with payPath 40 marks the withdrawal's ledger row, which shares
            // payOrderNO with the Pay_With row.
            Assert.Equal(30, l["tranType"]);
            Assert.Equal(40, l["payPath"]);
            Assert.Equal(w["payOrderNO"], l["payOrderNO"]);
        }

        [Fact]
        public void WithdrawResult_CancelsOnlyUnderReview_RefundsTheBalance()
        {
            var u = NewUser(balance: 50m);
            decimal amt = Math.Max(Set("withMinPrice"), 20m);
            Site.Api("MyCenter/CreateWithdraw", new { userId = u.Id, amt });
            int id = (int)Site.Scalar("select id from Pay_With where userId=@u", "@u", u.Id);
            // Cancels withdrawal id for the given user. The amt of 1 sent here is not what comes
            // back: the asserts below expect the full withdrawn amount to be refunded.
            Func<int, int> cancel = userId => (int)Site.Api("MyCenter/WithdrawResult", new { userId, id, amt = 1m, payPath = 40 })["statusCode"];
            Assert.NotEqual(200, cancel(NewUser().Id));          // not another user's
            Assert.Equal(50m - amt, Balance(u));

            Assert.Equal(200, cancel(u.Id));
            Assert.Equal(50m, Balance(u));
            Assert.Equal(30, Site.Scalar("select state from Pay_With where id=@id", "@id", id));
            // The refund is the newest ledger row: positive, with payPath 40.
            var l = Site.Rows("select * from Pay_InOutDetail where userId=@u order by id", "@u", u.Id).Last();
            Assert.Equal(amt, l["amount"]);
            Assert.Equal(40, l["payPath"]);
            Assert.Equal(1024, cancel(u.Id));                    // cancelled (or rejected) already
            Assert.Equal(50m, Balance(u));
            // Marked as paid out directly in the database.
            Site.Exec("update Pay_With set state=20 where id=@id", "@id", id);
            Assert.Equal(1023, cancel(u.Id));                    // paid out: locked
            // A userId of 0 is refused with 1005.
            Assert.Equal(1005, (int)Site.Api("MyCenter/WithdrawResult", new { userId = 0, id })["statusCode"]);
        }

        [Fact]
        public void ConfirmGoods_CompletesOrder()
        {
            var u = NewUser();
            string id = Order(u, NewGoods(60, 10, 1m), 1);
            Func<int, int> confirm = userId => (int)Site.Api("MyCenter/ConfirmGoods", new { userId, orderId = int.Parse(id) })["statusCode"];
            Assert.NotEqual(200, confirm(u.Id));                // not shipped yet
            // State 30 counts as shipped; only from here can the owner confirm.
            Site.Exec("update Order_Order set orderState=30 where id=@id", "@id", int.Parse(id));
            Assert.NotEqual(200, confirm(NewUser().Id));         // not another user's
            Assert.Equal(30, Site.Scalar("select orderState from Order_Order where id=@id", "@id", int.Parse(id)));
            Assert.Equal(200, confirm(u.Id));
            var o = Row("select orderState,signDateTime from Order_Order where id=@id", "@id", int.Parse(id));
            // 50 is the completed state, and a signing time is recorded.
            Assert.Equal(50, o["orderState"]);
            Assert.NotNull(o["signDateTime"]);
            Assert.Equal(1005, (int)Site.Api("MyCenter/ConfirmGoods", new { userId = 0, orderId = int.Parse(id) })["statusCode"]);
        }

        [Fact]
        public void UpdateUserInfo_SavesPayeeDetails()
        {
            var u = NewUser();
            var r = Site.Api("MyCenter/UpdateUserInfo", new { openId = u.OpenId, alipayAccount = "a@b.cn", bankCardNo = "6222001", openingBank = "工商银行", name = "张三" });
            Assert.Equal(200, (int)r["statusCode"]);
            var row = Row("select alipayAccount,bankCardNo,openingBank,name from Sys_Users where id=@id", "@id", u.Id);
            Assert.Equal(new object[] { "a@b.cn", "6222001", "工商银行", "张三" }, row.Values);
            // An unknown openId gives 1005.
            Assert.Equal(1005, (int)Site.Api("MyCenter/UpdateUserInfo", new { openId = "t-nobody-" + Guid.NewGuid() })["statusCode"]);
        }

        [Fact]
        public void IsFirst_TellsFirstPurchaseOfAGrade()
        {
            var u = NewUser();
            int vip = NewGoods(20, 20, 1m), ch = NewGoods(50, 20, 1m), free = NewGoods(10, 20, 1m);
            Func<string, JObject> isFirst = id => Site.Api("MyCenter/IsFirst", new { userId = u.Id, orderId = int.Parse(id) });
            string first = Order(u, vip, 1);
            var r = isFirst(first);
            // isFirst 1 marks the first order of a grade, and the body names that grade.
            Assert.Equal(1, (int)r["body"]["isFirst"]);
            Assert.Equal("VIP会员", (string)r["body"]["userGradeName"]);
            // With the first VIP order moved to state 30, the next VIP order answers 2.
            Site.Exec("update Order_Order set orderState=30 where id=@id", "@id", int.Parse(first));
            Assert.Equal(2, (int)isFirst(Order(u, vip, 1))["body"]["isFirst"]);
            Assert.Equal("开发者", (string)isFirst(Order(u, ch, 1))["body"]["userGradeName"]);
            // Free-member goods (type 10) give a null body: there is no grade to report.
            Assert.Equal(JTokenType.Null, isFirst(Order(u, free, 1))["body"].Type);
            // Order id 0 matches no order, giving 1026.
            Assert.Equal(1026, (int)isFirst("0")["statusCode"]);
        }
    }
}
