using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace Models
{
    /// <summary>
    /// Sets EF6 up for SQLite in code: the provider, and connections made from plain connection
    /// strings such as "Data Source=/path/meetings.db". Dates are written and read as they are, with
    /// no time zone, so a UTC value (EnddateUTC) reads back as UTC on a server not on UTC.
    /// </summary>
    public class SQLiteDbConfiguration : DbConfiguration, IDbConnectionFactory
    {
        public SQLiteDbConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            SetDefaultConnectionFactory(this);
            SQLiteFunction.RegisterFunction(typeof(TruncateTime));
            SQLiteFunction.RegisterFunction(typeof(AddMinutes));
            SQLiteFunction.RegisterFunction(typeof(AddSeconds));
        }

        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            return new SQLiteConnection(nameOrConnectionString + ";DateTimeFormatString=yyyy-MM-dd HH:mm:ss.FFFFFFF");
        }

        // EF's canonical date functions reach SQLite under their own names.
        [SQLiteFunction(Name = "TruncateTime", Arguments = 1, FuncType = FunctionType.Scalar)]
        class TruncateTime : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                return args[0] is string value ? SQLiteConvert.ToString(SQLiteConvert.ToDateTime(value).Date) : args[0];
            }
        }

        [SQLiteFunction(Name = "AddMinutes", Arguments = 2, FuncType = FunctionType.Scalar)]
        class AddMinutes : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                return args[0] is string value ? SQLiteConvert.ToString(SQLiteConvert.ToDateTime(value).AddMinutes(Convert.ToDouble(args[1]))) : args[0];
            }
        }

        [SQLiteFunction(Name = "AddSeconds", Arguments = 2, FuncType = FunctionType.Scalar)]
        class AddSeconds : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                return args[0] is string value ? SQLiteConvert.ToString(SQLiteConvert.ToDateTime(value).AddSeconds(Convert.ToDouble(args[1]))) : args[0];
            }
        }
    }
}
