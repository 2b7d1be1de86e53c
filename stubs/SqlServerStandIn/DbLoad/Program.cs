// Loader of the SQL Server stand-in on MariaDB: runs a T-SQL script file, split into batches on GO lines,
// through the stand-in (each batch translated for MariaDB) against a connection string.
// Usage: mono DbLoad.exe "<connection string>" <file.sql> [more.sql ...]
using System;
using System.IO;
using System.Text;

namespace SqlServerStandIn.DbLoad
{
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: DbLoad.exe \"<connection string>\" <file.sql> [more.sql ...]");
                return 2;
            }
            using (var connection = new StandInConnection(args[0]))
            {
                connection.Open();
                for (int f = 1; f < args.Length; f++)
                {
                    string script = File.ReadAllText(args[f], Encoding.UTF8);
                    int n = 0;
                    foreach (var batch in TSqlTranslator.SplitBatches(script))
                    {
                        n++;
                        using (var command = connection.CreateCommand())
                        {
                            command.CommandText = batch;
                            command.CommandTimeout = 300;
                            try
                            {
                                command.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                Console.Error.WriteLine("{0}: batch {1} failed: {2}", args[f], n, ex.Message);
                                Console.Error.WriteLine(batch.Trim());
                                Console.Error.WriteLine("-- as sent to MariaDB:");
                                Console.Error.WriteLine(TSqlTranslator.Translate(batch));
                                return 1;
                            }
                        }
                    }
                    Console.WriteLine("{0}: {1} batches loaded", args[f], n);
                }
            }
            return 0;
        }
    }
}
