/*
 * Copies values between an object's public properties and Web Forms controls, matching them by
 * name. Both directions first call FindControls, which walks the control tree and maps each
 * lower-case property name to the first control whose ID is a prefix plus that name.
 * EntityBindingToControls turns each readable property into invariant-culture text and writes it
 * into a list, text or hidden control. EntityGetFromControls reads the text back and converts it
 * to the property's type. CloneV2 is separate: for each pair of types it compiles one
 * property-copying delegate and keeps it in a static field.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Common.Define
{
    /// <summary>
    /// 实体与页面控件互相赋值。控件 ID 为前缀加属性名（首字母大写），
    /// 例如 txtAdminName ⇔ adminName，ddlRoleId ⇔ roleId，hfPic ⇔ pic，txaDescription ⇒ description
    /// </summary>
    public class BindHelper
    {
        /// <summary>
        /// 控件 ID 前缀
        /// </summary>
        private static readonly string[] Prefixes = { "txt", "txa", "ddl", "hf" };

        #region 实体 → 控件

        /// <summary>
        /// 把实体的属性值显示到同名控件
        /// </summary>
        public static void EntityBindingToControls(object entity, ControlCollection controls)
        {
            if (entity == null)
            {
                return;
            }
            Dictionary<string, Control> map = FindControls(controls);
            foreach (PropertyInfo pro in entity.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                Control control;
                // Matching ignores case: property adminName becomes the key "adminname", which the
                // control txtAdminName also produces.
                if (!pro.CanRead || pro.GetIndexParameters().Length > 0 || !map.TryGetValue(pro.Name.ToLower(), out control))
                {
                    continue;
                }
                object value = pro.GetValue(entity);
                string text = value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
                SetControlValue(control, text);
            }
        }

        private static void SetControlValue(Control control, string text)
        {
            // ListControl is tested before ITextControl because ListControl also implements
            // ITextControl, and the list branch must take precedence.
            if (control is ListControl)
            {
                ListControl list = (ListControl)control;
                ListItem item = list.Items.FindByValue(text);
                if (item != null)
                {
                    // ClearSelection leaves exactly one item selected, even in a multi-select
                    // list. If the value is absent from a list that already has items, the current
                    // selection stays as it was.
                    list.ClearSelection();
                    item.Selected = true;
                }
                else if (list.Items.Count == 0)
                {
                    //列表稍后才绑定数据：SelectedValue 会保留到绑定之后再选中
                    list.SelectedValue = text;
                }
            }
            else if (control is ITextControl)
            {
                ((ITextControl)control).Text = text;
            }
            else if (control is HiddenField)
            {
                ((HiddenField)control).Value = text;
            }
        }

        #endregion

        #region 控件 → 实体

        /// <summary>
        /// 把同名控件的值写入实体属性（按属性类型转换；数字控件为空时可空属性写 null，其余保持原值）
        /// </summary>
        public static void EntityGetFromControls(object entity, ControlCollection controls)
        {
            if (entity == null)
            {
                return;
            }
            Dictionary<string, Control> map = FindControls(controls);
            foreach (PropertyInfo pro in entity.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                Control control;
                if (!pro.CanWrite || pro.GetIndexParameters().Length > 0 || !map.TryGetValue(pro.Name.ToLower(), out control))
                {
                    continue;
                }
                string text = GetControlValue(control);
                // int? is unwrapped to int so Convert.ChangeType gets a concrete target type.
                Type type = Nullable.GetUnderlyingType(pro.PropertyType) ?? pro.PropertyType;
                // True for reference types and for Nullable<T>; only these can take null when the
                // control is blank.
                bool nullable = !pro.PropertyType.IsValueType || Nullable.GetUnderlyingType(pro.PropertyType) != null;
                if (type == typeof(string))
                {
                    pro.SetValue(entity, text);
                }
                else if (string.IsNullOrWhiteSpace(text))
                {
                    // Blank text sets an int? property to null but leaves a plain int property
                    // unchanged.
                    if (nullable)
                    {
                        pro.SetValue(entity, null);
                    }
                }
                else
                {
                    // Surrounding spaces are trimmed, so " 25 " becomes 25 for an int property;
                    // text that does not parse throws FormatException.
                    pro.SetValue(entity, Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture));
                }
            }
        }

        private static string GetControlValue(Control control)
        {
            // The same ListControl-first order is kept here. HtmlTextArea is read as well, and any
            // other control gives null.
            if (control is ListControl)
            {
                return ((ListControl)control).SelectedValue;
            }
            if (control is ITextControl)
            {
                return ((ITextControl)control).Text;
            }
            if (control is HiddenField)
            {
                return ((HiddenField)control).Value;
            }
            if (control is HtmlTextArea)
            {
                return ((HtmlTextArea)control).Value;
            }
            return null;
        }

        #endregion

        #region 内部方法

        /// <summary>
        /// 找出控件树中按命名规则命名的控件：键为去掉前缀的小写属性名（不进入 Repeater 等列表控件的模板行）
        /// </summary>
        private static Dictionary<string, Control> FindControls(ControlCollection controls)
        {
            var map = new Dictionary<string, Control>();
            // The children are reversed before being pushed so they pop in page order. If two
            // controls yield the same name, the earlier one in the page wins, because of the
            // ContainsKey check.
            var stack = new Stack<Control>(controls.Cast<Control>().Reverse());
            while (stack.Count > 0)
            {
                Control control = stack.Pop();
                string id = control.ID;
                if (!string.IsNullOrEmpty(id))
                {
                    foreach (string prefix in Prefixes)
                    {
                        // The prefix must be followed by an upper-case letter: "txtName" matches,
                        // but "txtname" and "txt" do not. The break stops at the first prefix that
                        // fits.
                        if (id.Length > prefix.Length && id.StartsWith(prefix, StringComparison.Ordinal) && char.IsUpper(id[prefix.Length]))
                        {
                            string name = id.Substring(prefix.Length).ToLower();
                            if (!map.ContainsKey(name))
                            {
                                map.Add(name, control);
                            }
                            break;
                        }
                    }
                }
                // Only Repeater and its subclasses stop the descent, so controls repeated in its
                // template rows never enter the map; the Repeater itself can still be mapped.
                if (control is Repeater)
                {
                    continue;
                }
                foreach (Control child in control.Controls.Cast<Control>().Reverse())
                {
                    stack.Push(child);
                }
            }
            return map;
        }

        #endregion

        /// <summary>
        /// 实体复制（浅拷贝）：按同名属性把 TIn 的值赋给新的 TOut，复制方法首次使用时生成并缓存
        /// </summary>
        public static class CloneV2<TIn, TOut>
        {
            /// <summary>
            /// Initialized once for each closed pair of TIn and TOut, so reflection and compilation
            /// happen only on first use of that pair.
            /// </summary>
            private static readonly Func<TIn, TOut> cache = GetFunc();

            private static Func<TIn, TOut> GetFunc()
            {
                ParameterExpression parameter = Expression.Parameter(typeof(TIn), "p");
                List<MemberBinding> bindings = new List<MemberBinding>();
                foreach (PropertyInfo item in typeof(TOut).GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (!item.CanWrite || item.GetIndexParameters().Length > 0)
                    {
                        continue;
                    }
                    PropertyInfo source = typeof(TIn).GetProperty(item.Name, BindingFlags.Public | BindingFlags.Instance);
                    // The source property must have the same name, exact case, and an assignable
                    // type: int → int? is copied, but int? → int or long → int is skipped. Skipped
                    // properties keep the values set by the constructor.
                    if (source == null || !source.CanRead || source.GetIndexParameters().Length > 0 || !item.PropertyType.IsAssignableFrom(source.PropertyType))
                    {
                        continue;
                    }
                    bindings.Add(Expression.Bind(item, Expression.Property(parameter, source)));
                }
                // If TOut has no public parameterless constructor, Expression.New throws, and the
                // first use of Trans surfaces it as a TypeInitializationException.
                MemberInitExpression init = Expression.MemberInit(Expression.New(typeof(TOut)), bindings);
                return Expression.Lambda<Func<TIn, TOut>>(init, parameter).Compile();
            }

            /// <summary>
            /// 复制实体，null 得到 default(TOut)
            /// </summary>
            public static TOut Trans(TIn tIn)
            {
                if (tIn == null)
                {
                    return default(TOut);
                }
                // The copy is shallow: reference-typed properties of the copy point to the same
                // objects as the source.
                return cache(tIn);
            }
        }
    }
}
