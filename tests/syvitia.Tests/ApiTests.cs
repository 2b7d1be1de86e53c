/*
 * Drives each Web API action end to end: a test seeds rows straight into the database with
 * Site.Exec, calls the action through Site.Api or Site.Get, then checks both the JSON answer and
 * the rows left behind. The NewGoods, Code and Ids helpers are shared by the tests. Each test
 * makes its own users and goods, with GUID-based titles or a random staff id, so no test depends
 * on another's rows or on the order the tests run in. The last test reads the server's info.log
 * from the length it had before one call.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Common.Define;
using Newtonsoft.Json.Linq;
using Xunit;

namespace syvitia.Tests
{
    /// <summary>
    /// The mini-program's Web API called over HTTP as the mini-program calls it, and the timing log.
    /// </summary>
    public class ApiTests
    {
        #region helpers

        /// <summary>
        /// Inserts one goods row with a unique title starting t-goods-, likes left NULL and num 3,
        /// and returns the id that Exec hands back; isShelves 10 and isDistribution 1 are the
        /// defaults GetIndex lists, so tests pass isShelves 20 or isDistribution 0 to make goods
        /// that must be left out.
        /// </summary>
        private static int NewGoods(int goodsType, decimal price, int isShelves = 10, int isDistribution = 1)
        {
            return (int)Site.Exec("insert into Goods_Goods(title,firstPic,goodsType,sellPrice,originalPrice,postage,isShelves," +
                "isDistribution,saleType,num,bannerTwo,likes) values (@t,'f.png',@g,@p,99,0,@s,@d,10,3,'two.png',NULL)",
                "@t", "t-goods-" + Guid.NewGuid().ToString("N"), "@g", goodsType, "@p", price, "@s", isShelves, "@d", isDistribution);
        }

        /// <summary>
        /// Reads the numeric statusCode of an API answer; 200 is success and the other codes the
        /// tests compare are the refusals each action returns.
        /// </summary>
        private static int Code(JObject answer)
        {
            return (int)answer["statusCode"];
        }

        /// <summary>
        /// Keeps the answer's order, so tests can check order as well as membership.
        /// </summary>
        private static int[] Ids(JToken list)
        {
            return list.Select(t => (int)t["id"]).ToArray();
        }

        #endregion

        [Fact]
        public void GetToken_IssuesOneCachedTokenPerStaffId()
        {
            // A random six-digit staff id makes it unlikely that a token issued for another run's
            // staff id is reused.
            int staff = new Random().Next(100000, 999999);
            JObject first = JObject.Parse(Site.Get("/api/GetToken/GetToken?staffId=" + staff));
            JObject again = JObject.Parse(Site.Get("/api/GetToken/GetToken?staffId=" + staff));
            Assert.Equal(200, Code(first));
            Assert.Equal(staff, (int)first["body"]["StaffId"]);
            // Both calls must return the same SignToken, so the token is kept per staff id instead
            // of being issued anew.
            Assert.Equal((string)first["body"]["SignToken"], (string)again["body"]["SignToken"]);
            // A staffId that is not a number is refused with 400.
            Assert.Equal(400, Code(JObject.Parse(Site.Get("/api/GetToken/GetToken?staffId=abc"))));
        }

        [Fact]
        public void Authorization_StoresProfile_RegisteredOnlyWithPhone()
        {
            string openId;
            int id = Site.NewUser(out openId);
            // With a phone the profile is stored and state set to 10; the answer's body is the
            // user's id.
            JObject answer = Site.Api("GetOpenId/Authorization", new { openId, nickName = "张三", headPic = "h.png", phone = "13900000001", country = "CN", prov = "GD", city = "SZ" });
            Assert.Equal(id, (int)answer["body"]);
            var row = Site.Rows("select * from Sys_Users where id=@id", "@id", id)[0];
            Assert.Equal("张三", row["nickName"]);
            Assert.Equal("13900000001", row["phone"]);
            Assert.Equal(10, Convert.ToInt32(row["state"]));

            // The same openId sent again without a phone moves the user to state 20.
            Site.Api("GetOpenId/Authorization", new { openId, nickName = "张三" });
            Assert.Equal(20, Convert.ToInt32(Site.Scalar("select state from Sys_Users where id=@id", "@id", id)));
            // An openId with no user row gives body 0 instead of an error code.
            Assert.Equal(0, (int)Site.Api("GetOpenId/Authorization", new { openId = "t-unknown-" + Guid.NewGuid(), nickName = "x" })["body"]);
        }

        [Fact]
        public void GetUserInfo_NamesEveryGradeAndTheState()
        {
            string openId;
            int id = Site.NewUser(out openId);
            // The pay password is stored encrypted; the answer must show that one is set yet not
            // carry the stored value.
            string stored = EncryPassword.Encrypt("135790");
            // userGrade holds pipe-separated grade codes, and GetUserInfo maps each code to its
            // name, joined again with a pipe.
            Site.Exec("update Sys_Users set userGrade='10|20', payPassword=@p where id=@id", "@p", stored, "@id", id);
            JToken body = Site.Api("GetOpenId/GetUserInfo", new { openId })["body"];
            Assert.Equal(id, (int)body["id"]);
            Assert.False(string.IsNullOrEmpty((string)body["payPassword"]));      // set, but not handed out
            Assert.NotEqual(stored, (string)body["payPassword"]);
            Assert.Equal("微商城客户|VIP会员", (string)body["userGradeName"]);
            Assert.Equal("未注册", (string)body["stateName"]);
            Assert.Equal(JTokenType.Null, Site.Api("GetOpenId/GetUserInfo", new { openId = "t-unknown-" + Guid.NewGuid() })["body"].Type);
        }

        [Fact]
        public void GetBaseSetList_ReturnsTheSettingsRow()
        {
            // Expected values come from the lowest-id settings row, so the API must answer with
            // that row.
            var row = Site.Rows("select * from Sys_BaseSet order by id limit 1")[0];
            JToken body = Site.Api("BaseSet/GetBaseSetList", new { })["body"];
            Assert.Equal(Convert.ToInt32(row["maxCodeCount"]), (int)body["maxCodeCount"]);
            Assert.Equal(Convert.ToDecimal(row["withMinPrice"]), (decimal)body["withMinPrice"]);
        }

        [Fact]
        public void Constants_BothForms()
        {
            // GetConstantList puts a JSON string in its body, which has to be parsed a second
            // time, while GetConstantList1 returns an object; both must carry the same telephone.
            JObject list = JObject.Parse((string)Site.Api("Constant/GetConstantList", new { })["body"]);
            Assert.Equal("13000000000", (string)list["telephone"]);
            Assert.False(string.IsNullOrEmpty((string)list["technical"]));
            JToken body = Site.Api("Constant/GetConstantList1", new { })["body"];
            Assert.Equal("13000000000", (string)body["telephone"]);
            Assert.False(string.IsNullOrEmpty((string)body["technical"]));
        }

        [Fact]
        public void GetIndex_ChannelBannersBySortAndShelvedDistributionGoodsByType()
        {
            // All banners share one random title so this run's rows can be told apart.
            string tag = Guid.NewGuid().ToString("N");
            long late = Site.Exec("insert into Sys_Banner(title,pic,type,sort,oId) values (@t,'p.png',30,-900,0)", "@t", tag);
            long early = Site.Exec("insert into Sys_Banner(title,pic,type,sort,oId) values (@t,'p.png',30,-901,0)", "@t", tag);
            // The type 20 banner must be left out of the channel banner list.
            long other = Site.Exec("insert into Sys_Banner(title,pic,type,sort,oId) values (@t,'p.png',20,-902,0)", "@t", tag);
            // Goods types 30, 40 and 50 feed the wholesaler, distributor and agent lists.
            int wholesale = NewGoods(30, 1m), distributor = NewGoods(40, 1m), agent = NewGoods(50, 1m);
            int offShelf = NewGoods(30, 1m, isShelves: 20), noDistribution = NewGoods(40, 1m, isDistribution: 0);

            JToken body = Site.Api("ChannelIndex/GetIndex", new { })["body"];
            var banners = Ids(body["channelBannerList"]).ToList();
            Assert.DoesNotContain((int)other, banners);
            // IndexOf gives -1 for a missing id, which the first check rules out; early (sort
            // -901) must come before late (sort -900), so banners are in ascending sort order.
            Assert.True(banners.IndexOf((int)early) >= 0 && banners.IndexOf((int)early) < banners.IndexOf((int)late));
            Assert.Contains(wholesale, Ids(body["wholesalerGoodsList"]));
            Assert.Contains(distributor, Ids(body["distributorGoodsList"]));
            Assert.Contains(agent, Ids(body["agentGoodsList"]));
            // Goods with isShelves 20 are left out even though their type matches.
            Assert.DoesNotContain(offShelf, Ids(body["wholesalerGoodsList"]));
            // Goods with isDistribution 0 are left out of the distributor list.
            Assert.DoesNotContain(noDistribution, Ids(body["distributorGoodsList"]));
        }

        [Fact]
        public void GetGoodsById_ReturnsTheGoods()
        {
            int goods = NewGoods(40, 12.5m);
            JToken body = Site.Api("Goods/GetGoodsById", new { id = goods })["body"];
            Assert.StartsWith("t-goods-", (string)body["title"]);
            Assert.Equal(12.5m, (decimal)body["sellPrice"]);
            Assert.Equal(40, (int)body["goodsType"]);
            // The answer names the bannerTwo column banneTwo.
            Assert.Equal("two.png", (string)body["banneTwo"]);
            // likes was inserted as NULL and comes back as 0.
            Assert.Equal(0, (int)body["likes"]);
        }

        [Fact]
        public void Like_AddCancelReadd_CountsOnTheGoods()
        {
            int user = Site.NewUser(), goods = NewGoods(40, 1m);
            // Reads the counter on the goods row, which AddLike and CancelLike must keep in step
            // with the like's state.
            Func<int> likes = () => Convert.ToInt32(Site.Scalar("select likes from Goods_Goods where id=@g", "@g", goods));
            var like = new { userId = user, goodsId = goods };
            // Before any like exists, GetLike answers 1013.
            Assert.Equal(1013, Code(Site.Api("Like/GetLike", like)));

            Assert.Equal(200, Code(Site.Api("Like/AddLike", like)));
            Assert.Equal(1, likes());
            Assert.Equal("HavingLiked", (string)Site.Api("Like/GetLike", like)["body"]["stateLikeName"]);
            // A second AddLike while liked is refused with 1012 and leaves the count at 1.
            Assert.Equal(1012, Code(Site.Api("Like/AddLike", like)));
            Assert.Equal(1, likes());

            Site.Api("Like/CancelLike", like);
            Assert.Equal(0, likes());
            JToken state = Site.Api("Like/GetLike", like)["body"];
            Assert.Equal("Canceled", (string)state["stateLikeName"]);
            // Cancelling stamps a cancelTime on the like.
            Assert.NotNull((string)state["cancelTime"]);
            // Cancelling an already cancelled like must not take the count below 0.
            Site.Api("Like/CancelLike", like);
            Assert.Equal(0, likes());

            Site.Api("Like/AddLike", like);
            Assert.Equal(1, likes());
            // Liking again revives the single Like_Goods row instead of inserting a second one.
            Assert.Equal(1L, Convert.ToInt64(Site.Scalar("select count(*) from Like_Goods where userId=@u and goodsId=@g", "@u", user, "@g", goods)));
            // An unknown user is refused with 1004.
            Assert.Equal(1004, Code(Site.Api("Like/AddLike", new { userId = -1, goodsId = goods })));
        }

        [Fact]
        public void Address_AddListUpdateGetDelete()
        {
            int user = Site.NewUser();
            Site.Api("Address/AddAddress", new { userId = user, name = "A", phone = "1", address = "addr A", isDefault = 0 });
            Site.Api("Address/AddAddress", new { userId = user, name = "B", phone = "2", address = "addr B", isDefault = 0 });
            JToken list = Site.Api("Address/GetAddress", new { userId = user })["body"]["userDeliveryAddressList"];
            // A comes before B; as the first address it is also the default, which is listed
            // first.
            Assert.Equal(new[] { "A", "B" }, list.Select(a => (string)a["name"]).ToArray());
            // list[1] is B's row, given the order just checked.
            int b = (int)list[1]["id"];

            Assert.Equal(200, Code(Site.Api("Address/UpdateAddress", new { userId = user, id = b, name = "B2", phone = "22", address = "addr B2", isDefault = 0 })));
            JToken one = Site.Api("Address/GetAddressById", new { id = b })["body"];
            Assert.Equal("B2", (string)one["name"]);
            Assert.Equal("addr B2", (string)one["address"]);
            // An update sent with isDefault 0 is stored as 2.
            Assert.Equal(2, (int)one["isDefault"]);
            // another user's id can neither change the address nor take it over
            int other = Site.NewUser();
            // Another user's id sent with B's id is refused, so an address cannot be edited or
            // reassigned by a user who does not own it.
            Assert.NotEqual(200, Code(Site.Api("Address/UpdateAddress", new { userId = other, id = b, name = "X", phone = "9", address = "x", isDefault = 1 })));
            var row = Site.Rows("select userId, name, isDefault from User_DeliveryAddress where id=@id", "@id", b).Single();
            // Owner, name and flag are all still as the owner left them.
            Assert.Equal(new object[] { user, "B2", 2 }, new[] { row["userId"], row["name"], row["isDefault"] });

            Assert.Equal(200, Code(Site.Api("Address/DeleteAddress", new { id = b })));
            // Only A remains after B is deleted.
            Assert.Single(Site.Api("Address/GetAddress", new { userId = user })["body"]["userDeliveryAddressList"]);
            // An unknown user is refused with 1006.
            Assert.Equal(1006, Code(Site.Api("Address/AddAddress", new { userId = -1, name = "x", isDefault = 0 })));
        }

        [Fact]
        public void Address_OneDefaultKeptThroughAddUpdateAndDelete()
        {
            int user = Site.NewUser();
            // Single throws unless GetDefaultAddress returns exactly one address, so every call
            // also checks that only one default exists.
            Func<int> defaultId = () => (int)Site.Api("Address/GetDefaultAddress", new { userId = user })["body"]["userDeliveryAddressList"].Single()["id"];
            Site.Api("Address/AddAddress", new { userId = user, name = "first", address = "1", isDefault = 0 });
            int first = defaultId();                         // the first address becomes the default
            Site.Api("Address/AddAddress", new { userId = user, name = "second", address = "2", isDefault = 0 });
            Assert.Equal(first, defaultId());
            // Adding an address with isDefault 1 takes the default away from the first address.
            Site.Api("Address/AddAddress", new { userId = user, name = "third", address = "3", isDefault = 1 });
            int third = defaultId();
            Assert.NotEqual(first, third);

            // Setting the flag on an existing address makes it the default again.
            Site.Api("Address/UpdateAddress", new { userId = user, id = first, name = "first", address = "1", isDefault = 1 });
            Assert.Equal(first, defaultId());
            // The default address heads the GetAddress list.
            Assert.Equal(first, (int)Site.Api("Address/GetAddress", new { userId = user })["body"]["userDeliveryAddressList"][0]["id"]);
            Site.Api("Address/UpdateAddress", new { userId = user, id = first, name = "first", address = "1", isDefault = 0 });
            Assert.Equal(first, defaultId());                // clearing the flag keeps the default

            // Deleting the default must still leave exactly one of the remaining two flagged.
            Site.Api("Address/DeleteAddress", new { id = first });
            Assert.Equal(1L, Convert.ToInt64(Site.Scalar("select count(*) from User_DeliveryAddress where userId=@u and isDefault=1", "@u", user)));
        }

        [Fact]
        public void ShoppingCart_AddListEditDeleteOneAndSeveral()
        {
            int user = Site.NewUser(), g1 = NewGoods(40, 1m), g2 = NewGoods(40, 2m), g3 = NewGoods(40, 3m);
            foreach (int g in new[] { g1, g2, g3 })
                Assert.Equal(200, Code(Site.Api("ShoppingCart/AddShoppingCart", new { userId = user, goodsId = g, goodsNum = 2 })));
            JToken list = Site.Api("ShoppingCart/GetShoppingCartList", new { userId = user })["body"];
            // The cart lists lines newest first: g3, g2, g1.
            Assert.Equal(new[] { g3, g2, g1 }, list.Select(c => (int)c["goodsId"]).ToArray());
            Assert.StartsWith("t-goods-", (string)list[0]["title"]);
            // Cart ids follow that same order, so cart[2] is g1's line.
            int[] cart = Ids(list);

            Site.Api("ShoppingCart/EditShoppingCart", new { shoppingCartId = cart[2], userId = user, goodsId = g1, goodsNum = 7 });
            Assert.Equal(7, Convert.ToInt32(Site.Scalar("select goodsNum from Goods_ShoppingCart where id=@id", "@id", cart[2])));
            // An edit from another user is refused, and the quantity checked next stays 7.
            Assert.NotEqual(200, Code(Site.Api("ShoppingCart/EditShoppingCart", new { shoppingCartId = cart[2], userId = Site.NewUser(), goodsId = g2, goodsNum = 9 })));
            Assert.Equal(7, Convert.ToInt32(Site.Scalar("select goodsNum from Goods_ShoppingCart where id=@id", "@id", cart[2])));
            Assert.Equal(200, Code(Site.Api("ShoppingCart/DeleteShoppingCart", new { id = cart[0] })));
            // Several lines are deleted by passing their ids joined with commas.
            Assert.Equal(200, Code(Site.Api("ShoppingCart/DeleteRangeShoppingCart", new { ids = cart[1] + "," + cart[2] })));
            Assert.Empty(Site.Api("ShoppingCart/GetShoppingCartList", new { userId = user })["body"]);

            // Deleting nothing, whether a line already gone or an empty id list, gives 1002.
            Assert.Equal(1002, Code(Site.Api("ShoppingCart/DeleteShoppingCart", new { id = cart[0] })));   // deleted already
            Assert.Equal(1002, Code(Site.Api("ShoppingCart/DeleteRangeShoppingCart", new { ids = "" })));
            // An unknown user cannot add to a cart (1004).
            Assert.Equal(1004, Code(Site.Api("ShoppingCart/AddShoppingCart", new { userId = -1, goodsId = g1, goodsNum = 1 })));
        }

        [Fact]
        public void Order_CreateOnePerLine_ListSearchCancelUpdate()
        {
            int user = Site.NewUser(), g1 = NewGoods(30, 12.5m), g2 = NewGoods(40, 3.2m);
            Site.Api("Address/AddAddress", new { userId = user, name = "收件人", phone = "138", address = "road 1", isDefault = 1 });
            int address = Convert.ToInt32(Site.Scalar("select id from User_DeliveryAddress where userId=@u", "@u", user));

            JObject created = Site.Api("Order/CreateOrder", new { userId = user, deliveryAddressId = address, payPath = 10,
                goodsOrderList = new[] { new { goodsId = g1, goodsNum = 2 }, new { goodsId = g2, goodsNum = 3 } } });
            // CreateOrder makes one order per goods line and returns their ids comma-separated, in
            // the order the rows were inserted.
            int[] ids = ((string)created["body"]).Split(',').Select(int.Parse).ToArray();
            Assert.Equal(2, ids.Length);
            var rows = Site.Rows("select * from Order_Order where usersId=@u order by id", "@u", user);
            Assert.Equal(ids, rows.Select(r => Convert.ToInt32(r["id"])).ToArray());
            // 12.5 × 2 = 25.00 and 3.2 × 3 = 9.60.
            Assert.Equal(25.00m, Convert.ToDecimal(rows[0]["totalPrice"]));   // sellPrice x goodsNum
            Assert.Equal(9.60m, Convert.ToDecimal(rows[1]["totalPrice"]));
            Assert.Equal(30, Convert.ToInt32(rows[0]["orderType"]));           // the goods' type
            Assert.Equal(40, Convert.ToInt32(rows[1]["orderType"]));
            // Every new order starts at state 10 with the recipient's name and address copied from
            // the chosen address.
            Assert.All(rows, r => { Assert.Equal(10, Convert.ToInt32(r["orderState"])); Assert.Equal("收件人", r["name"]); Assert.Equal("road 1", r["address"]); });

            JToken list = Site.Api("Order/GetOrderList", new { userId = user, orderState = 10 })["body"];
            // Orders are listed newest first.
            Assert.Equal(new[] { ids[1], ids[0] }, Ids(list));
            Assert.StartsWith("t-goods-", (string)list[0]["title"]);
            Assert.Equal(ids[0], (int)Site.Api("Order/SearchOrder", new { orderId = ids[0], userId = user })["body"].Single()["id"]);

            Assert.Equal(200, Code(Site.Api("Order/CancelOrder", new { id = ids[1], userId = user })));
            // Cancelling moves the order to state 40.
            Assert.Equal(40, Convert.ToInt32(Site.Scalar("select orderState from Order_Order where id=@id", "@id", ids[1])));
            // The action is routed as updateOrder, lower-case first letter.
            Assert.Equal(200, Code(Site.Api("Order/updateOrder", new { orderId = ids[0], deliveryAddressId = address, payPath = 20, userId = user })));
            Assert.Equal(1004, Code(Site.Api("Order/CreateOrder", new { userId = -1, deliveryAddressId = 0, goodsOrderList = new[] { new { goodsId = g1, goodsNum = 1 } } })));

            // another user's address is not copied into an order
            int other = Site.NewUser();
            // An address owned by another user gives 1009 and creates no order.
            Assert.Equal(1009, Code(Site.Api("Order/CreateOrder", new { userId = other, deliveryAddressId = address, goodsOrderList = new[] { new { goodsId = g1, goodsNum = 1 } } })));
            // count(*) comes back as a long, hence 0L.
            Assert.Equal(0L, Site.Scalar("select count(*) from Order_Order where usersId=@u", "@u", other));
        }

        [Fact]
        public void Order_ListByState_AllLeavesOutCancelled_OthersOrdersUntouched()
        {
            int user = Site.NewUser(), other = Site.NewUser(), goods = NewGoods(40, 1m);
            var line = new[] { new { goodsId = goods, goodsNum = 1 } };
            // deliveryAddressId 0 still creates an order, and each single-line call returns one
            // id.
            int[] ids = Enumerable.Range(0, 5).Select(i => int.Parse((string)Site.Api("Order/CreateOrder",
                new { userId = user, deliveryAddressId = 0, goodsOrderList = line })["body"])).ToArray();
            int[] states = { 10, 20, 30, 40, 50 };
            for (int i = 0; i < 5; i++)
                Site.Exec("update Order_Order set orderState=@s where id=@id", "@s", states[i], "@id", ids[i]);

            // orderState 0 lists every state except 40, newest first, so ids[3] is missing.
            Assert.Equal(new[] { ids[4], ids[2], ids[1], ids[0] }, Ids(Site.Api("Order/GetOrderList", new { userId = user, orderState = 0 })["body"]));
            Assert.Equal(new[] { ids[2] }, Ids(Site.Api("Order/GetOrderList", new { userId = user, orderState = 30 })["body"]));
            // Another user sees none of these orders, neither in the list nor by searching for one
            // of their ids.
            Assert.Empty(Site.Api("Order/GetOrderList", new { userId = other, orderState = 0 })["body"]);
            Assert.Empty(Site.Api("Order/SearchOrder", new { orderId = ids[0], userId = other })["body"]);

            // Cancelling someone else's order gives 1008 and leaves its state at 10.
            Assert.Equal(1008, Code(Site.Api("Order/CancelOrder", new { id = ids[0], userId = other })));
            Assert.Equal(10, Convert.ToInt32(Site.Scalar("select orderState from Order_Order where id=@id", "@id", ids[0])));
            // An unknown user gives 1004 before any ownership check.
            Assert.Equal(1004, Code(Site.Api("Order/CancelOrder", new { id = ids[0], userId = -1 })));
        }

        [Fact]
        public void Ledger_ByTranType_NewestFirst_WithdrawalStateOrNone()
        {
            int user = Site.NewUser();
            string sql = "insert into Pay_InOutDetail(userId,amount,tranType,payPath,tranDateTime,description,payOrderNO) values (@u,@a,@t,20,@d,'t',@n)";
            // Withdrawal rows get unique payOrderNO values so each can be matched to a Pay_With
            // row.
            string w1 = "with|" + Guid.NewGuid().ToString("N"), w2 = "with|" + Guid.NewGuid().ToString("N");
            Site.Exec(sql, "@u", user, "@a", 5m, "@t", 20, "@d", "2026-01-01 10:00:00", "@n", "p1");
            Site.Exec(sql, "@u", user, "@a", 6m, "@t", 20, "@d", "2026-01-02 10:00:00", "@n", "p2");
            Site.Exec(sql, "@u", user, "@a", 3m, "@t", 10, "@d", "2026-01-02 10:00:00", "@n", "p3");
            long withdrawn = Site.Exec(sql, "@u", user, "@a", 10m, "@t", 30, "@d", "2026-01-03 10:00:00", "@n", w1);
            long cancelled = Site.Exec(sql, "@u", user, "@a", -10m, "@t", 30, "@d", "2026-01-04 10:00:00", "@n", w2);
            // Only w1 gets a Pay_With row, with state 10.
            Site.Exec("insert into Pay_With(userId,payOrderNO,amt,state,withDrawWay) values (@u,@n,10,10,1)", "@u", user, "@n", w1);

            JToken income = Site.Api("PayInOutDetail/GetPayInOutDetailList", new { userId = user, tranType = 20 })["body"];
            // Income rows come newest first by tranDateTime: 6 before 5.
            Assert.Equal(new[] { 6m, 5m }, income.Select(r => (decimal)r["amount"]).ToArray());
            // Only the one tranType 10 row is listed, so rows are filtered by type.
            Assert.Single(Site.Api("PayInOutDetail/GetPayInOutDetailList", new { userId = user, tranType = 10 })["body"]);

            // a withdrawal ledger row names its Pay_With state; one without a Pay_With row (e.g. a cancelled
            // withdrawal's row) has none
            JObject withdrawals = Site.Api("PayInOutDetail/GetPayInOutDetailList", new { userId = user, tranType = 30 });
            Assert.Equal(200, Code(withdrawals));
            // The cancelled row is newer, so it comes first.
            Assert.Equal(new[] { (int)cancelled, (int)withdrawn }, Ids(withdrawals["body"]));
            Assert.Equal(JTokenType.Null, withdrawals["body"][0]["stateName"].Type);
            // The withdrawn row takes its state name from Pay_With state 10.
            Assert.Equal("审核中", (string)withdrawals["body"][1]["stateName"]);
            Assert.Equal(1004, Code(Site.Api("PayInOutDetail/GetPayInOutDetailList", new { userId = -1, tranType = 20 })));
        }

        [Fact]
        public void Timing_EachActionLogsItsTimeToInfoLog()
        {
            // Climbs five folders up from the test binaries to src/logs/info.log, so it depends on
            // the build output layout.
            string log = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../src/logs/info.log"));
            // Keeps the log's length before the call so that only lines written afterwards are
            // checked; 0 if no log exists yet.
            long start = File.Exists(log) ? new FileInfo(log).Length : 0;
            Site.Api("Constant/GetConstantList1", new { });
            string added;
            // FileShare.ReadWrite and Delete let the log be opened while the server's logger still
            // holds it.
            using (var stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                // Math.Min keeps the seek inside a log that became shorter than the recorded
                // length.
                stream.Seek(Math.Min(start, stream.Length), SeekOrigin.Begin);
                added = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
            }
            // The expected text must match the logger's format exactly, including the full-width
            // colon and brackets.
            Assert.Contains("TimingActionFilter - [Timing] controller：【Constant】 - action：【GetConstantList1】 take:", added);
        }
    }
}
