-- syvitia database schema, written as SQL Server takes it (loaded here through the SQL Server stand-in's translator).
-- One table per entity class in src/Model/Entities, table name = class name, one column per property,
-- column types matching the property types: int -> INT, int? -> INT NULL, decimal -> DECIMAL(18,2), string -> NVARCHAR.
-- Times are stored as text "yyyy-MM-dd HH:mm:ss" because the code writes them as strings.

-- Mini-program users.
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
CREATE TABLE [Sys_Admin] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [adminName] NVARCHAR(100) NULL,
    [password] NVARCHAR(200) NULL,
    [roleId] INT NOT NULL DEFAULT 0
)
GO

-- Roles.
CREATE TABLE [Sys_Role] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [roleName] NVARCHAR(100) NULL,
    [description] NVARCHAR(500) NULL
)
GO

-- Back-office menus; menuUrl is what BasePage.CheckRole / BaseHandle.CheckRole compute ("goods/goods_list.aspx").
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
CREATE TABLE [Sys_OperLogDtl] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [operLogId] INT NOT NULL DEFAULT 0,
    [oldJson] NVARCHAR(MAX) NULL,
    [newJson] NVARCHAR(MAX) NULL
)
GO

-- Banners.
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
CREATE TABLE [Sys_VerificationCode] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [userId] INT NOT NULL DEFAULT 0,
    [code] NVARCHAR(20) NULL,
    [codeTime] NVARCHAR(50) NULL
)
GO

-- Goods.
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
CREATE TABLE [User_Rela] (
    [id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [openId] NVARCHAR(100) NULL,
    [pOpenId] NVARCHAR(100) NULL,
    [type] INT NULL,
    [level] INT NULL
)
GO

-- Delivery addresses.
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
