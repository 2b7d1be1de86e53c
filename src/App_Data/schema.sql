-- syvitia database schema, written as SQL Server takes it (loaded here through the SQL Server stand-in's translator).
-- One table per entity class in src/Model/Entities, table name = class name, one column per property,
-- column types matching the property types: int -> INT, int? -> INT NULL, decimal -> DECIMAL(18,2), string -> NVARCHAR.
-- Times are stored as text "yyyy-MM-dd HH:mm:ss" because the code writes them as strings.
-- The "raw SQL reads" notes list the columns that hand-written SQL in the code names (besides EF's own queries).

-- Mini-program users.
-- Raw SQL reads: select * / count(*) filtered by id, openId, nickName, userGrade, insDateTime (MyCenterController,
-- ashx/users/users.ashx, ashx/order/user.ashx); joins read u.id, u.openId, u.nickName, u.name
-- (inOutDetail.ashx, order.ashx, userRela.ashx, users.userRela.ashx, with.ashx).
CREATE TABLE [Sys_Users] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [openId] NVARCHAR(100) NULL,
    [nickName] NVARCHAR(100) NULL,
    [headPic] NVARCHAR(500) NULL,
    [phone] NVARCHAR(50) NULL,
    [country] NVARCHAR(50) NULL,
    [prov] NVARCHAR(50) NULL,
    [city] NVARCHAR(50) NULL,
    [state] INT NULL,
    [userGrade] NVARCHAR(50) NULL,
    [insDateTime] NVARCHAR(50) NULL,
    [balance] DECIMAL(18,2) NULL,
    [payPassword] NVARCHAR(200) NULL,
    [name] NVARCHAR(100) NULL,
    [alipayAccount] NVARCHAR(100) NULL,
    [bankCardNo] NVARCHAR(100) NULL,
    [openingBank] NVARCHAR(100) NULL
)
GO

-- Back-office administrators.
-- Raw SQL reads: select a.id ,a.adminName,a.roleId from Sys_Admin a inner join Sys_Role r on a.roleId=r.id (BasePage,
-- BaseHandle); s.* filtered by adminName, roleId (ashx/admin/admin.ashx); select * (operLog_list); join a.adminName
-- (operLog.ashx).
CREATE TABLE [Sys_Admin] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [adminName] NVARCHAR(100) NULL,
    [password] NVARCHAR(200) NULL,
    [roleId] INT NOT NULL DEFAULT 0
)
GO

-- Roles.
-- Raw SQL reads: select * from Sys_Role (admin_edit, admin_list); joined as B.id, B.roleName (admin.ashx).
CREATE TABLE [Sys_Role] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [roleName] NVARCHAR(100) NULL,
    [description] NVARCHAR(500) NULL
)
GO

-- Back-office menus; menuUrl is what BasePage.CheckRole / BaseHandle.CheckRole compute ("goods/goods_list.aspx").
-- Raw SQL reads: select * where parentSn is null (menu_edit); s.* filtered by menuName, ordered by sort (menu.ashx);
-- select * where menuSn = (menu.ashx).
CREATE TABLE [Sys_Menu] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [menuSn] NVARCHAR(100) NULL,
    [parentSn] NVARCHAR(100) NULL,
    [menuName] NVARCHAR(100) NULL,
    [menuUrl] NVARCHAR(200) NULL,
    [sort] INT NOT NULL DEFAULT 0,
    [buttonIds] NVARCHAR(200) NULL
)
GO

-- Per-role menu permissions; buttonIds is a comma separated list of OperatorType values.
-- Raw SQL reads: delete from Sys_Permission where roleId= (role_edit).
CREATE TABLE [Sys_Permission] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [roleId] INT NOT NULL DEFAULT 0,
    [menuSn] NVARCHAR(100) NULL,
    [parentSn] NVARCHAR(100) NULL,
    [menuName] NVARCHAR(100) NULL,
    [menuUrl] NVARCHAR(200) NULL,
    [sort] INT NOT NULL DEFAULT 0,
    [buttonIds] NVARCHAR(200) NULL
)
GO

-- Operation log.
-- Raw SQL reads: s.id,s.operatorId,a.adminName,s.page,s.tableName,s.pageName,s.operatorDateTime,s.type, filtered by
-- operatorId, pageName, type, operatorDateTime (operLog.ashx).
CREATE TABLE [Sys_OperLog] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [operatorId] INT NOT NULL DEFAULT 0,
    [page] NVARCHAR(200) NULL,
    [pageName] NVARCHAR(100) NULL,
    [tableName] NVARCHAR(100) NULL,
    [operatorDateTime] NVARCHAR(50) NULL,
    [type] INT NULL
)
GO

-- Operation log detail: the data each logged operation touched.
-- Raw SQL reads: * filtered by operLogId, ordered by id, read through db.Sys_OperLogDtl.SqlQuery, so every column
-- here must be a property of Sys_OperLogDtl (operLogDtl.ashx).
CREATE TABLE [Sys_OperLogDtl] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [operLogId] INT NOT NULL DEFAULT 0,
    [oldJson] NVARCHAR(MAX) NULL,
    [newJson] NVARCHAR(MAX) NULL
)
GO

-- Banners.
-- Raw SQL reads: b.id,b.pic,b.title,b.type,b.sort,b.oId inner join Goods_Goods g on b.oId = g.id, filtered by title,
-- type (banner.ashx); select * where id in (banner.ashx).
CREATE TABLE [Sys_Banner] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [title] NVARCHAR(200) NULL,
    [pic] NVARCHAR(500) NULL,
    [type] INT NULL,
    [sort] INT NOT NULL DEFAULT 0,
    [oId] INT NOT NULL DEFAULT 0
)
GO

-- Base settings (one row).
-- Raw SQL reads: select top 1 * from Sys_BaseSet (BaseSetController, VerificationCodeController).
CREATE TABLE [Sys_BaseSet] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [withMinPrice] DECIMAL(18,2) NOT NULL DEFAULT 0,
    [withServiceCharge] DECIMAL(18,2) NOT NULL DEFAULT 0,
    [recommendHighChannelFirst] INT NOT NULL DEFAULT 0,
    [recommendChannelFirst] INT NOT NULL DEFAULT 0,
    [recommendChannel] INT NOT NULL DEFAULT 0,
    [toBeRecommendChannelOrEnter] DECIMAL(18,2) NOT NULL DEFAULT 0,
    [recommendChannelCommission] DECIMAL(18,2) NOT NULL DEFAULT 0,
    [recommendChannelCommissionRepeat] DECIMAL(18,2) NOT NULL DEFAULT 0,
    [recommendOfficeFirst] INT NOT NULL DEFAULT 0,
    [recommendOffice] INT NOT NULL DEFAULT 0,
    [recommendOfficeRepeat] DECIMAL(18,2) NOT NULL DEFAULT 0,
    [recommendGoods] DECIMAL(18,2) NOT NULL DEFAULT 0,
    [pic] NVARCHAR(500) NULL,
    [maxCodeCount] INT NOT NULL DEFAULT 0,
    [notice] NVARCHAR(MAX) NULL
)
GO

-- SMS verification codes.
-- Raw SQL reads: select top 1 * / count(*) where DateDiff(day,codeTime,getdate())=0 and userId=@p0 order by codeTime
-- (VerificationCodeController).
CREATE TABLE [Sys_VerificationCode] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [userId] INT NOT NULL DEFAULT 0,
    [code] NVARCHAR(20) NULL,
    [codeTime] NVARCHAR(50) NULL
)
GO

-- Goods.
-- Raw SQL reads: select * where goodsType in (...) (banner_edit); * filtered by title, goodsType, isShelves, ordered by
-- a sortable column (goods.ashx); select * where id in (goods.ashx); joins read title, firstPic, id
-- (OrderController, ShoppingCartController, order.ashx, userOrder.ashx, banner.ashx).
CREATE TABLE [Goods_Goods] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [title] NVARCHAR(200) NULL,
    [firstPic] NVARCHAR(500) NULL,
    [goodsType] INT NULL,
    [goodsAddress] NVARCHAR(200) NULL,
    [goodsDetail] NVARCHAR(MAX) NULL,
    [initBrowseVolume] INT NULL,
    [browseVolume] INT NULL,
    [showBrowseVolume] INT NULL,
    [sellPrice] DECIMAL(18,2) NULL,
    [originalPrice] DECIMAL(18,2) NULL,
    [postage] DECIMAL(18,2) NULL,
    [initSellStock] INT NULL,
    [sellStock] INT NULL,
    [showSellStock] INT NULL,
    [num] INT NULL,
    [isShelves] INT NULL,
    [receiptDays] INT NULL,
    [sort] INT NOT NULL DEFAULT 0,
    [isDistribution] INT NULL,
    [saleType] INT NULL,
    [bannerOne] NVARCHAR(500) NULL,
    [bannerTwo] NVARCHAR(500) NULL,
    [likes] INT NULL
)
GO

-- Shopping cart.
-- Raw SQL reads: c.*,ca.title ... left join Goods_Goods ca on c.goodsId=ca.id, filtered by userId, ordered by Id
-- (ShoppingCartController).
CREATE TABLE [Goods_ShoppingCart] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [userId] INT NOT NULL DEFAULT 0,
    [goodsId] INT NOT NULL DEFAULT 0,
    [goodsNum] INT NOT NULL DEFAULT 0
)
GO

-- Goods likes (EF queries only).
CREATE TABLE [Like_Goods] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [userId] INT NOT NULL DEFAULT 0,
    [goodsId] INT NOT NULL DEFAULT 0,
    [stateLike] INT NOT NULL DEFAULT 0,
    [createTime] NVARCHAR(50) NULL,
    [cancelTime] NVARCHAR(50) NULL
)
GO

-- Orders (one row per goods line).
-- Raw SQL reads: c.*/o.* joined with Goods_Goods title, firstPic and Sys_Users nickName, filtered by usersId, goodsId,
-- orderState, orderType, payPath, goodsOrderNO, insDateTime (OrderController, order.ashx, userOrder.ashx);
-- select * where id=@orderId and usersId=@userId (OrderController); select sum(totalPrice) where id in (pay.ashx);
-- update ... set signDateTime=CONVERT(varchar(100), GETDATE(), 20),orderState=50 where orderState=30 and
-- DateDiff(MINUTE,deliverDateTime,getdate())>10080, and set orderState=40 where orderState=10 and
-- insDateTime <= dateadd(mi,-30,getdate()) (confirmReceipt.ashx).
-- No title/firstPic/nickName columns here: the joins above add them next to o.*.
CREATE TABLE [Order_Order] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [payOrderNO] NVARCHAR(100) NULL,
    [goodsOrderNO] NVARCHAR(100) NULL,
    [goodsId] INT NOT NULL DEFAULT 0,
    [usersId] INT NOT NULL DEFAULT 0,
    [goodsNum] INT NULL,
    [totalPrice] DECIMAL(18,2) NULL,
    [postage] NVARCHAR(50) NULL,
    [orderType] INT NULL,
    [orderState] INT NULL,
    [payPath] INT NULL,
    [deliveryAddressId] INT NOT NULL DEFAULT 0,
    [name] NVARCHAR(100) NULL,
    [phone] NVARCHAR(50) NULL,
    [prov] NVARCHAR(50) NULL,
    [city] NVARCHAR(50) NULL,
    [area] NVARCHAR(50) NULL,
    [address] NVARCHAR(500) NULL,
    [expressCompany] NVARCHAR(100) NULL,
    [expressNumber] NVARCHAR(100) NULL,
    [insDateTime] NVARCHAR(50) NULL,
    [payDateTime] NVARCHAR(50) NULL,
    [deliverDateTime] NVARCHAR(50) NULL,
    [signDateTime] NVARCHAR(50) NULL
)
GO

-- Ledger.
-- Raw SQL reads: select * where tranType = and userId= (PayInOutDetailController); select p.*,b.state ... left join
-- Pay_With B on B.payOrderNO=p.payOrderNO where tranType = and p.userId = order by tranDateTime desc
-- (PayInOutDetailController); p.*, u.nickName filtered by userId, tranType, payPath, tranDateTime (inOutDetail.ashx,
-- userInOutDetail.ashx).
CREATE TABLE [Pay_InOutDetail] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [userId] INT NOT NULL DEFAULT 0,
    [amount] DECIMAL(18,2) NOT NULL DEFAULT 0,
    [tranType] INT NULL,
    [payPath] INT NULL,
    [tranDateTime] NVARCHAR(50) NULL,
    [description] NVARCHAR(200) NULL,
    [payOrderNO] NVARCHAR(100) NULL
)
GO

-- Withdrawals.
-- Raw SQL reads: p.id,p.userId,u.name,p.amt,p.withDateTime,p.state,p.checkDateTime,p.checkUserId,p.remark filtered by
-- state, withDateTime (with.ashx); b.state, B.payOrderNO (PayInOutDetailController). No tranType/tranDateTime/name
-- columns here: those queries name them unqualified or add them next to p.*.
CREATE TABLE [Pay_With] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [userId] INT NULL,
    [payOrderNO] NVARCHAR(100) NULL,
    [amt] DECIMAL(18,2) NOT NULL DEFAULT 0,
    [actAmt] DECIMAL(18,2) NOT NULL DEFAULT 0,
    [withDateTime] NVARCHAR(50) NULL,
    [state] INT NULL,
    [remark] NVARCHAR(500) NULL,
    [withDrawWay] INT NOT NULL DEFAULT 0,
    [checkDateTime] NVARCHAR(50) NULL,
    [checkUserId] NVARCHAR(100) NULL
)
GO

-- Referral relations.
-- Raw SQL reads: select openId where pOpenId=@pOpenId and level= and type= and openId!=@openId (MyCenterController);
-- r.level,r.type,r.openId ... inner join Sys_Users u on r.openId = u.openId, filtered by pOpenId, type, level, ordered
-- by r.id (userRela.ashx, users.userRela.ashx).
CREATE TABLE [User_Rela] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [openId] NVARCHAR(100) NULL,
    [pOpenId] NVARCHAR(100) NULL,
    [type] INT NULL,
    [level] INT NULL
)
GO

-- Delivery addresses.
-- Raw SQL reads: select * / select top 1 * where userId=, update set isDefault = 2 where userId=@userId
-- (AddressController); * filtered by userId, ordered by isDefault (deliveryAddress.ashx).
CREATE TABLE [User_DeliveryAddress] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [userId] INT NULL,
    [name] NVARCHAR(100) NULL,
    [phone] NVARCHAR(50) NULL,
    [prov] NVARCHAR(50) NULL,
    [city] NVARCHAR(50) NULL,
    [area] NVARCHAR(50) NULL,
    [address] NVARCHAR(500) NULL,
    [isDefault] INT NULL
)
GO
