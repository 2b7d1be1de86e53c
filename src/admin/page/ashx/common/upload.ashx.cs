/*
 * Receives one uploaded image per request and stores it under the site's upload folder, in a
 * subfolder named by the dic parameter, under a new GUID-based file name. ProcessRequest sends
 * act=upload to SavePic and act=uploadm to SavePicm. Both map the folder and pass it and the final
 * file name through EnsureInside and EnsurePicture before writing anything. Each answers with a
 * small JSON-RPC-style object carrying the stored name, or result error. SavePicm also writes a
 * copy scaled to maxWidth and prefixed with m, built by SizeImageWithOldPercent, which crops with
 * CutImage and then stretches. Failures inside a save method are logged and turned into the error
 * reply instead of propagating.
 */
using Common.API;
using Model;
using System;
using System.Linq;
using System.Web;
using System.IO;
using Common.Define;
using Newtonsoft.Json;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Web.SessionState;
using System.Net;

namespace syvitia.admin.page.ashx.common
{
    /// <summary>
    /// upload 的摘要说明
    /// </summary>
    public class upload : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            // Replies are JSON text sent as text/plain; an act other than the two handled below
            // gets an empty body.
            context.Response.ContentType = "text/plain";
            string act = context.Request.Params["act"];
            if (act == "upload")
            {
                //upload 文件
                string dic = context.Request.Params["dic"];
                // SavePic writes the JSON reply itself; End then stops the response so nothing
                // more is appended.
                SavePic(dic);
                context.Response.End();

            }
            if (act == "uploadm")
            {
                //upload 文件
                string fileDic = context.Request.Params["dic"];
                // Convert.ToInt32 turns a missing maxWidth into 0, which makes both thumbnail
                // dimensions 0. SavePicm then answers with the error reply, although by then the
                // full-size file has already been saved.
                int maxWidth = Convert.ToInt32(context.Request.Params["maxWidth"]);
                SavePicm(fileDic, maxWidth);
                context.Response.End();

            }

        }

        /// <summary>
        /// Throws UnauthorizedAccessException unless path resolves to baseDir itself or to
        /// somewhere beneath it.
        /// </summary>
        private static void EnsureInside(string baseDir, string path)
        {
            // The root is normalised to exactly one trailing separator, so a sibling folder such
            // as upload2 does not pass the prefix test for upload.
            string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            // GetFullPath resolves any .. segments first, so a dic such as ../x is judged by where
            // it really lands; the comparison ignores case, as Windows paths do.
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase) && !string.Equals(full, root, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException(path);
            }
        }

        /// <summary>
        /// 只保存图片：扩展名不是图片的文件（例如 .aspx）不能写进网站目录
        /// </summary>
        private static void EnsurePicture(string fileName)
        {
            // Only the extension is checked, after lower-casing, so x.PNG passes; a name with no
            // extension gives an empty string and is refused.
            string[] pictures = { ".jpg", ".jpeg", ".png", ".gif", ".bmp" };
            if (!pictures.Contains(Path.GetExtension(fileName).ToLowerInvariant()))
            {
                throw new UnauthorizedAccessException(fileName);
            }
        }

        /// <summary>
        /// Follows the same steps as SavePic, except that no name value is read. The extension
        /// comes only from the ContentType subtype, without the jpeg-to-jpg mapping, so image/jpeg
        /// gives .jpeg, which EnsurePicture accepts.
        /// </summary>
        private void SaveFile( string dic)
        {

            string targetDir;
            string id;
            try
            {
                targetDir = "~/upload/" + dic + "/";
                id = string.Empty;

                //如果是~开头获取服务器的相对路径
                targetDir = targetDir.IndexOf("~") > -1 ? HttpContext.Current.Server.MapPath(targetDir) : targetDir;
                EnsureInside(HttpContext.Current.Server.MapPath("~/upload/"), targetDir);

                HttpFileCollection files = System.Web.HttpContext.Current.Request.Files;

                if (!Directory.Exists(targetDir)) Directory.CreateDirectory(targetDir);

                //示例：给新文件重命名   
                //根据上传文件的类型,获取类型字符串(.xls/.doc)
                string[] type = files[0].ContentType.Split('/');
                // A ContentType without a slash makes type[1] throw, and a request with no file
                // makes files[0] throw; both end in the error reply.
                string typeStr = type[1];
                // Thirty-two hex digits from a GUID with its dashes removed, so the client's own
                // base name is never used for the stored file.
                id = Guid.NewGuid().ToString().Replace("-", "") + "." + typeStr;
                string filename = targetDir + id;
                // Checked only after the full name is built, because the extension comes from the
                // request.
                EnsureInside(targetDir, filename);
                EnsurePicture(filename);

                //保存文件到指定路径
                //另存为一个新的文件并获取到带扩展名的文件名  
                files[0].SaveAs(filename);
                // Only the bare file name is returned, not the folder.
                string str = "{\"jsonrpc\" : \"2.0\", \"result\" : \"success\", \"id\" : \"" + id + "\"}";
                HttpContext.Current.Response.Write(str);
            }
            catch (Exception ex)
            {
                // Errors are logged and reported as result error; the HTTP status code is not
                // changed.
                LogHelper.ErrorLog(GetType(), ex);//写入日志
                string str = "{\"jsonrpc\" : \"2.0\", \"result\" : \"error\"}";
                HttpContext.Current.Response.Write(str);
            }

        }

        /// <summary>
        /// Stores the first posted file. The extension comes from the name request value when one
        /// is given, and otherwise from the ContentType subtype.
        /// </summary>
        private void SavePic(string dic)
        {
            //upload 文件
            string targetDir;
            string id;
            try
            {
                targetDir = "~/upload/" + dic + "/";
                id = string.Empty;

                //如果是~开头获取服务器的相对路径
                targetDir = targetDir.IndexOf("~") > -1 ? HttpContext.Current.Server.MapPath(targetDir) : targetDir;
                // The mapped folder must lie inside ~/upload/ before anything is created, so
                // CreateDirectory never runs for a path outside it.
                EnsureInside(HttpContext.Current.Server.MapPath("~/upload/"), targetDir);

                HttpFileCollection files = System.Web.HttpContext.Current.Request.Files;

                if (!Directory.Exists(targetDir)) Directory.CreateDirectory(targetDir);

                //示例：给新文件重命名   
                //根据上传文件的类型,获取类型字符串(.xls/.doc)
                string[] type = files[0].ContentType.Split('/');
                // image/jpeg becomes jpg; other subtypes such as png or gif are used as they are,
                // and one such as svg+xml is later refused by EnsurePicture.
                string typeStr = (type[1].Equals("jpeg", StringComparison.CurrentCultureIgnoreCase) ? "jpg" : type[1]);
                string sourceName = HttpContext.Current.Request["name"];
                if (!string.IsNullOrEmpty(sourceName))
                {
                    // Everything after the last dot is kept. For example, photo.final.PNG gives
                    // <guid>.PNG, which passes the case-insensitive check, while a name with no
                    // dot becomes the whole extension and is refused.
                    id = Guid.NewGuid().ToString().Replace("-", "") + "." + sourceName.Split('.').Last();
                }
                else
                {
                    id = Guid.NewGuid().ToString().Replace("-", "") + "." + typeStr;
                }
                string filename = targetDir + id;
                EnsureInside(targetDir, filename);
                EnsurePicture(filename);

                // The posted bytes are written as received under the checked name.
                files[0].SaveAs(filename);
                string str = "{\"jsonrpc\" : \"2.0\", \"result\" : \"success\", \"id\" : \"" + id + "\"}";
                HttpContext.Current.Response.Write(str);
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(GetType(), ex);//写入日志
                string str = "{\"jsonrpc\" : \"2.0\", \"result\" : \"error\"}";
                HttpContext.Current.Response.Write(str);
            }
        }



        /// <summary>
        /// Works like SavePic, then also writes a version scaled to maxWidth under the same name
        /// with an m prefix. The id it returns is that prefixed name.
        /// </summary>
        private void SavePicm(string dic, int maxWidth)
        {
            //upload 文件
            string targetDir;
            string id;
            try
            {
                targetDir = "~/upload/" + dic + "/";
                id = string.Empty;

                //如果是~开头获取服务器的相对路径
                targetDir = targetDir.IndexOf("~") > -1 ? HttpContext.Current.Server.MapPath(targetDir) : targetDir;
                EnsureInside(HttpContext.Current.Server.MapPath("~/upload/"), targetDir);

                HttpFileCollection files = System.Web.HttpContext.Current.Request.Files;

                if (!Directory.Exists(targetDir)) Directory.CreateDirectory(targetDir);

                //示例：给新文件重命名   
                //根据上传文件的类型,获取类型字符串(.xls/.doc)
                string[] type = files[0].ContentType.Split('/');
                string typeStr = (type[1].Equals("jpeg", StringComparison.CurrentCultureIgnoreCase) ? "jpg" : type[1]);
                string sourceName = HttpContext.Current.Request["name"];
                if (!string.IsNullOrEmpty(sourceName))
                {
                    id = Guid.NewGuid().ToString().Replace("-", "") + "." + sourceName.Split('.').Last();
                }
                else
                {
                    id = Guid.NewGuid().ToString().Replace("-", "") + "." + typeStr;
                }
                string filename = targetDir + id;
                EnsureInside(targetDir, filename);
                EnsurePicture(filename);
                // The thumbnail name is checked as well, before either file is written.
                EnsureInside(targetDir, targetDir + "m" + id);

                //另存为一个新的文件并获取到带扩展名的文件名   
                files[0].SaveAs(filename);
                //保存原始文件和缩略图
                //用Image类加载上传上来的图片
                System.Drawing.Image image = System.Drawing.Image.FromFile(filename);
                //目标图形高度 原始图形高度 * 目标宽度 / 原始宽度  

                int iHeight = Convert.ToInt32((double)image.Height / ((double)image.Width) * maxWidth);//根据maxWidth等比例缩放

                // The height keeps the aspect ratio. An 800x600 upload with maxWidth 200 gives
                // 600/800*200 = 150, so the ratio computed inside is (200/150)*(600/800) = 1 and
                // nothing is cropped beyond rounding.
                System.Drawing.Bitmap b = SizeImageWithOldPercent(image, maxWidth, iHeight);

                // The thumbnail is encoded as GIF whatever its extension says. If
                // SizeImageWithOldPercent returned null, this call throws and the error reply is
                // sent, while the full-size file remains.
                b.Save(targetDir + "m" + id, System.Drawing.Imaging.ImageFormat.Gif);
                b.Dispose();
                // Image.FromFile keeps the saved file locked until the image is disposed.
                image.Dispose();

                // The reply names the thumbnail, with its m prefix, not the full-size file.
                string str = "{\"jsonrpc\" : \"2.0\", \"result\" : \"success\", \"id\" : \"m" + id + "\"}";
                HttpContext.Current.Response.Write(str);
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(GetType(), ex);//写入日志
                string str = "{\"jsonrpc\" : \"2.0\", \"result\" : \"error\"}";
                HttpContext.Current.Response.Write(str);
            }
        }

        /// <summary>  
        /// 处理URL与local path  
        /// </summary>  
        /// <param name="path"></param>  
        /// <returns></returns>  
        private System.Drawing.Image GetImage(string path)
        {

            // A path starting with http, including https, is fetched with a 10-second timeout;
            // anything else is read as a local file.
            if (path.StartsWith("http"))
            {
                WebRequest webRequest = WebRequest.Create(path);
                webRequest.Timeout = 10000;
                HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();
                Stream stream = response.GetResponseStream();
                return System.Drawing.Image.FromStream(stream);
            }
            else
            {
                return System.Drawing.Image.FromFile(path);
            }
        }

        /// <summary>
        /// Reads smallPath + fileName and writes a width x height thumbnail beside it as m +
        /// fileName. smallPath must end with a separator, because the parts are joined by plain
        /// concatenation.
        /// </summary>
        private void CreateThumbnailImage(string fileName, string smallPath, int width, int height)
        {

            //注意缩略图名字前面有m  
            string newFileName = "m" + fileName;

            //用Image类加载要缩略的图片  
            System.Drawing.Image originalImage = System.Drawing.Image.FromFile(smallPath + fileName);

            System.Drawing.Image img;

            System.Drawing.Image.GetThumbnailImageAbort abortCallback = new System.Drawing.Image.GetThumbnailImageAbort(callBack);

            // GetThumbnailImage requires an abort delegate, and callBack supplies it; the callback
            // data pointer is zero.
            img = originalImage.GetThumbnailImage(width, height, abortCallback, new IntPtr());

            img.Save(smallPath + newFileName);

            //释放资源  
            originalImage.Dispose();
            img.Dispose();

        }
        private bool callBack()
        {
            return true;
        }

        /// <summary>
        /// Copies the image to a bitmap, draws strAdd in red near the bottom centre and saves the
        /// result as GIF at the mapped newFileName. For a 400-pixel-wide image, the text starts at
        /// x = 400/2 - 80 = 120, 30 pixels above the bottom edge.
        /// </summary>
        private void AddInfo(System.Drawing.Image image, string strAdd, string newFileName, int fontSize)
        {
            //先加载成位图  

            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(image);
            //在位图上添加文字  

            System.Drawing.Graphics graphOfPhoto = System.Drawing.Graphics.FromImage(bmp);
            //自定义字体  

            graphOfPhoto.DrawString(strAdd, new System.Drawing.Font("宋体", fontSize), new System.Drawing.SolidBrush(System.Drawing.Color.Red), image.Width / 2 - 80, image.Height - 30);

            //保存文件  

            bmp.Save(HttpContext.Current.Server.MapPath(newFileName), System.Drawing.Imaging.ImageFormat.Gif);
        }
        #region 生成等比例缩略图
        /// <summary>
        /// 功能描述：生产等比例缩略图
        /// </summary>
        /// <param name="srcImage">原图</param>
        /// <param name="iWidth">宽度宽度</param>
        /// <param name="iHeight">高度宽度</param>
        /// <returns></returns>
        public System.Drawing.Bitmap SizeImageWithOldPercent(System.Drawing.Image srcImage, int iWidth, int iHeight)
        {
            try
            {
                int sW = srcImage.Width;
                int sH = srcImage.Height;
                int startX = 0;
                int startY = 0;
                double ratio = 1.0;
                // ratio compares the target aspect (width/height) with the source aspect, and the
                // cut is centred. Example: 800x600 to 200x100 gives 2*0.75 = 1.5, so sW =
                // round(800/1.5) = 533 and startX = round(267/2) = 134. The 533 columns from x =
                // 134 are kept and then stretched to 200x100.
                ratio = (iWidth / (double)iHeight) * (srcImage.Height / (double)srcImage.Width);
                if (ratio > 1)
                {
                    sW = int.Parse(Math.Round(srcImage.Width / ratio).ToString());
                }
                else if (ratio < 1)
                {
                    // For ratio below 1 the height is cut instead: 800x600 to 200x200 gives ratio
                    // 0.75, sH = 450 and startY = 75.
                    sH = int.Parse(Math.Round(srcImage.Height * ratio).ToString());
                }
                if (sW != srcImage.Width)
                {
                    startX = Math.Abs(int.Parse(Math.Round((srcImage.Width - (double)sW) / 2).ToString()));
                }
                else if (sH != srcImage.Height)
                {
                    startY = Math.Abs(int.Parse(Math.Round((srcImage.Height - (double)sH) / 2).ToString()));
                }
                // CutImage can return null, for instance when the start point lies outside the
                // image; reading its size in DrawImage then throws into the catch below.
                Bitmap ResultBitmap = CutImage(srcImage, startX, startY, sW, sH);
                Bitmap bmpOut = new Bitmap(iWidth, iHeight);
                Graphics g = Graphics.FromImage(bmpOut);
                g.InterpolationMode = InterpolationMode.Default;
                g.DrawImage(ResultBitmap, new Rectangle(0, 0, iWidth, iHeight), new Rectangle(0, 0, ResultBitmap.Width, ResultBitmap.Height), GraphicsUnit.Pixel);
                g.Dispose();
                ResultBitmap.Dispose();
                return bmpOut;
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(GetType(), ex);
                // Callers get null on any failure, including a zero target size, for which new
                // Bitmap throws.
                return null;
            }
        }
        /// <summary>
        /// 从图片中剪出指定规格大小的图
        /// </summary>
        /// <param name="b">bitmap对象</param>
        /// <param name="StartX">开始坐标X</param>
        /// <param name="StartY">开始坐标Y</param>
        /// <param name="iWidth">宽度</param>
        /// <param name="iHeight">高度</param>
        /// <returns>新的Bitmap</returns>
        public Bitmap CutImage(System.Drawing.Image b, int StartX, int StartY, int iWidth, int iHeight)
        {
            if (b == null)
            {
                return null;
            }
            int w = b.Width;
            int h = b.Height;
            // A start point outside the image gives null. A size running past the edge is clamped:
            // width 800, StartX 134 and iWidth 700 become iWidth 666.
            if (StartX >= w || StartY >= h)
            {
                return null;
            }
            if (StartX + iWidth > w)
            {
                iWidth = w - StartX;
            }
            if (StartY + iHeight > h)
            {
                iHeight = h - StartY;
            }
            try
            {
                Bitmap bmpOut = new Bitmap(iWidth, iHeight);
                Graphics g = Graphics.FromImage(bmpOut);
                g.DrawImage(b, new Rectangle(0, 0, iWidth, iHeight), new Rectangle(StartX, StartY, iWidth, iHeight), GraphicsUnit.Pixel);
                g.Dispose();
                return bmpOut;
            }
            catch
            {
                // A non-positive width or height makes new Bitmap throw, which is returned here as
                // null.
                return null;
            }
        }
        #endregion
        public bool IsReusable
        {
            get
            {
                // With false, ASP.NET does not reuse this handler instance for another request.
                return false;
            }
        }
    }
}
