-- syvitia seed data, written as SQL Server takes it (loaded here through the SQL Server stand-in's translator).
-- Run once on a fresh database after schema.sql: identities start at 1, so the role and the administrator get id 1
-- (operLog_list.aspx treats administrator 1 as the super administrator).
--
-- Back-office login: admin / admin123 (password column = Common.Define.EncryPassword.Encrypt("admin123")).
--
-- Sys_Menu.menuUrl is what BasePage.CheckRole / BaseHandle.CheckRole compute from the requested file name:
--   page    "<x>_list.aspx" / "<x>_edit.aspx"  ->  "<x>/<x>_list.aspx"   (part before the first "_")
--   handler "<x>.ashx"                         ->  "<x>/<x>_list.aspx"   (part before the first ".")
-- The role's Sys_Permission row for that menu (same menuSn) must hold the button ids the page or handler checks
-- (a string Contains test on buttonIds).

-- Super administrator role.
INSERT INTO [Sys_Role] ([roleName], [description]) VALUES (N'超级管理员', N'拥有全部菜单和按钮权限')
GO

-- Super administrator: admin / admin123.
INSERT INTO [Sys_Admin] ([adminName], [password], [roleId])
SELECT N'admin', N'Yl3SsEYiEK/8sXpcqXbsGw==', [id] FROM [Sys_Role] WHERE [roleName] = N'超级管理员'
GO

-- Menus: three groups (parentSn NULL) and one menu per admin list page (parentSn = its group's menuSn).
INSERT INTO [Sys_Menu] ([menuSn], [parentSn], [menuName], [menuUrl], [sort], [buttonIds]) VALUES (N'menu-sys', NULL, N'系统管理', NULL, 1, NULL)
GO
INSERT INTO [Sys_Menu] ([menuSn], [parentSn], [menuName], [menuUrl], [sort], [buttonIds]) VALUES (N'menu-shop', NULL, N'商城管理', NULL, 2, NULL)
GO
INSERT INTO [Sys_Menu] ([menuSn], [parentSn], [menuName], [menuUrl], [sort], [buttonIds]) VALUES (N'menu-user', NULL, N'用户管理', NULL, 3, NULL)
GO
INSERT INTO [Sys_Menu] ([menuSn], [parentSn], [menuName], [menuUrl], [sort], [buttonIds]) VALUES (N'menu-admin', N'menu-sys', N'管理员', N'admin/admin_list.aspx', 11, N'10,11,12,20,21,30,31,32,40')
GO
INSERT INTO [Sys_Menu] ([menuSn], [parentSn], [menuName], [menuUrl], [sort], [buttonIds]) VALUES (N'menu-role', N'menu-sys', N'角色权限', N'role/role_list.aspx', 12, N'10,11,12,20,21,30,31,32,40')
GO
INSERT INTO [Sys_Menu] ([menuSn], [parentSn], [menuName], [menuUrl], [sort], [buttonIds]) VALUES (N'menu-menu', N'menu-sys', N'菜单', N'menu/menu_list.aspx', 13, N'10,11,12,20,21,30,31,32,40')
GO
INSERT INTO [Sys_Menu] ([menuSn], [parentSn], [menuName], [menuUrl], [sort], [buttonIds]) VALUES (N'menu-operLog', N'menu-sys', N'操作日志', N'operLog/operLog_list.aspx', 14, N'10,11,12,20,21,30,31,32,40')
GO
INSERT INTO [Sys_Menu] ([menuSn], [parentSn], [menuName], [menuUrl], [sort], [buttonIds]) VALUES (N'menu-operLogDtl', N'menu-sys', N'操作日志明细', N'operLogDtl/operLogDtl_list.aspx', 15, N'10,11,12,20,21,30,31,32,40')
GO
INSERT INTO [Sys_Menu] ([menuSn], [parentSn], [menuName], [menuUrl], [sort], [buttonIds]) VALUES (N'menu-baseSet', N'menu-sys', N'基础设置', N'baseSet/baseSet_list.aspx', 16, N'10,11,12,20,21,30,31,32,40')
GO
INSERT INTO [Sys_Menu] ([menuSn], [parentSn], [menuName], [menuUrl], [sort], [buttonIds]) VALUES (N'menu-banner', N'menu-shop', N'轮播图', N'banner/banner_list.aspx', 21, N'10,11,12,20,21,30,31,32,40')
GO
INSERT INTO [Sys_Menu] ([menuSn], [parentSn], [menuName], [menuUrl], [sort], [buttonIds]) VALUES (N'menu-goods', N'menu-shop', N'商品', N'goods/goods_list.aspx', 22, N'10,11,12,20,21,30,31,32,40')
GO
INSERT INTO [Sys_Menu] ([menuSn], [parentSn], [menuName], [menuUrl], [sort], [buttonIds]) VALUES (N'menu-order', N'menu-shop', N'订单', N'order/order_list.aspx', 23, N'10,11,12,20,21,30,31,32,40')
GO
INSERT INTO [Sys_Menu] ([menuSn], [parentSn], [menuName], [menuUrl], [sort], [buttonIds]) VALUES (N'menu-users', N'menu-user', N'用户', N'users/users_list.aspx', 31, N'10,11,12,20,21,30,31,32,40')
GO
INSERT INTO [Sys_Menu] ([menuSn], [parentSn], [menuName], [menuUrl], [sort], [buttonIds]) VALUES (N'menu-userRela', N'menu-user', N'推荐关系', N'userRela/userRela_list.aspx', 32, N'10,11,12,20,21,30,31,32,40')
GO
INSERT INTO [Sys_Menu] ([menuSn], [parentSn], [menuName], [menuUrl], [sort], [buttonIds]) VALUES (N'menu-inOutDetail', N'menu-user', N'收支明细', N'inOutDetail/inOutDetail_list.aspx', 33, N'10,11,12,20,21,30,31,32,40')
GO
INSERT INTO [Sys_Menu] ([menuSn], [parentSn], [menuName], [menuUrl], [sort], [buttonIds]) VALUES (N'menu-deliveryAddress', N'menu-user', N'收货地址', N'deliveryAddress/deliveryAddress_list.aspx', 34, N'10,11,12,20,21,30,31,32,40')
GO
INSERT INTO [Sys_Menu] ([menuSn], [parentSn], [menuName], [menuUrl], [sort], [buttonIds]) VALUES (N'menu-with', N'menu-user', N'提现', N'with/with_list.aspx', 35, N'10,11,12,20,21,30,31,32,40')
GO

-- The super administrator's role gets every menu with every button (as role_edit.aspx saves them: group rows
-- without buttons, page rows with the menu's buttonIds).
INSERT INTO [Sys_Permission] ([roleId], [menuSn], [parentSn], [menuName], [menuUrl], [sort], [buttonIds])
SELECT r.[id], m.[menuSn], m.[parentSn], m.[menuName], m.[menuUrl], m.[sort], m.[buttonIds]
FROM [Sys_Menu] m, [Sys_Role] r
WHERE r.[roleName] = N'超级管理员'
GO

-- Base settings (one row). Percentages are whole numbers (the code multiplies by 0.01); per-item commissions are
-- amounts; maxCodeCount is the daily limit of SMS verification codes per user.
INSERT INTO [Sys_BaseSet] ([withMinPrice], [withServiceCharge], [recommendHighChannelFirst], [recommendChannelFirst],
    [recommendChannel], [toBeRecommendChannelOrEnter], [recommendChannelCommission], [recommendChannelCommissionRepeat],
    [recommendOfficeFirst], [recommendOffice], [recommendOfficeRepeat], [recommendGoods], [pic], [maxCodeCount], [notice])
VALUES (10.00, 1.00, 20, 15, 10, 0.00, 5.00, 3.00, 10, 5, 2.00, 1.00, NULL, 5, N'欢迎光临')
GO
