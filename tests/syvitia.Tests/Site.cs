using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using MySqlConnector;
using Newtonsoft.Json.Linq;

namespace syvitia.Tests
{
    /// <summary>
    /// The running program (started by scripts/start.sh): HTTP calls as the mini-program or a browser
    /// makes them, and reads of the rows a call left in the database.
    /// </summary>
    public static class Site
    {
        public static readonly string BaseUrl = Environment.GetEnvironmentVariable("SYVITIA_URL") ?? "http://127.0.0.1:8080";
        public static readonly string WeChatUrl = Environment.GetEnvironmentVariable("SYVITIA_WECHAT_URL") ?? "http://127.0.0.1:9100";
        public static readonly string DbConnection = Environment.GetEnvironmentVariable("SYVITIA_DB")
            ?? "Server=127.0.0.1;Port=3306;Database=syvitia;User ID=syvitia;Password=syvitia;CharacterSet=utf8mb4";

        /// <summary>POSTs JSON to /api/{controller}/{action} and returns the answer's JSON.</summary>
        public static JObject Api(string controllerAction, object body)
        {
            using (var web = new WebClient { Encoding = Encoding.UTF8 })
            {
                web.Headers[HttpRequestHeader.ContentType] = "application/json";
                string text = web.UploadString(BaseUrl + "/api/" + controllerAction, JObject.FromObject(body).ToString());
                return JObject.Parse(text);
            }
        }

        /// <summary>GETs a path of the site (or a full URL) and returns the text of the answer.</summary>
        public static string Get(string pathOrUrl)
        {
            using (var web = new WebClient { Encoding = Encoding.UTF8 })
            {
                return web.DownloadString(pathOrUrl.StartsWith("http") ? pathOrUrl : BaseUrl + pathOrUrl);
            }
        }

        /// <summary>A fresh mini-program user: signs in with a WeChat code never used before; returns its id.</summary>
        public static int NewUser(out string openId)
        {
            JObject answer = Api("GetOpenId/GetOpenId", new { code = "t-" + Guid.NewGuid().ToString("N") });
            openId = (string)JObject.Parse((string)answer["body"])["openid"];
            return Convert.ToInt32(Scalar("select id from Sys_Users where openId=@o", "@o", openId));
        }

        public static int NewUser()
        {
            string openId;
            return NewUser(out openId);
        }

        /// <summary>Runs MariaDB SQL with @name parameters and returns the first column of the first row.</summary>
        public static object Scalar(string sql, params object[] nameValuePairs)
        {
            using (var conn = new MySqlConnection(DbConnection))
            using (var cmd = Command(conn, sql, nameValuePairs))
            {
                object value = cmd.ExecuteScalar();
                return value == DBNull.Value ? null : value;
            }
        }

        /// <summary>Runs MariaDB SQL with @name parameters and returns the rows as dictionaries.</summary>
        public static List<Dictionary<string, object>> Rows(string sql, params object[] nameValuePairs)
        {
            var rows = new List<Dictionary<string, object>>();
            using (var conn = new MySqlConnection(DbConnection))
            using (var cmd = Command(conn, sql, nameValuePairs))
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < reader.FieldCount; i++)
                        row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    rows.Add(row);
                }
            }
            return rows;
        }

        /// <summary>Runs MariaDB SQL with @name parameters; returns the new id for an insert.</summary>
        public static long Exec(string sql, params object[] nameValuePairs)
        {
            using (var conn = new MySqlConnection(DbConnection))
            using (var cmd = Command(conn, sql, nameValuePairs))
            {
                cmd.ExecuteNonQuery();
                return cmd.LastInsertedId;
            }
        }

        private static MySqlCommand Command(MySqlConnection conn, string sql, object[] nameValuePairs)
        {
            conn.Open();
            var cmd = new MySqlCommand(sql, conn);
            for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
                cmd.Parameters.AddWithValue((string)nameValuePairs[i], nameValuePairs[i + 1]);
            return cmd;
        }
    }
}
