// Stands in for the parts of SQLCipher that SQLite3 Multiple Ciphers lacks or sets differently:
// SQLCipher (version 4 settings) as the default cipher of every connection, and the SQL function
// sqlcipher_export(target[, source]) that copies a database's schema and rows into an attached one.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Data.Sqlite
{
    internal static unsafe class SqlCipherNative
    {
        private const string Library = "sqlite3mc";
        private const int SqliteOk = 0;
        private const int SqliteUtf8 = 1;
        private const int CodecTypeSqlCipher = 4;
        private const int SqlCipherVersion = 4;

        private static readonly object Sync = new object();
        private static bool _installed;

        [ModuleInitializer]
        internal static void Install()
        {
            lock (Sync)
            {
                if (_installed)
                {
                    return;
                }

                // Loading the provider first makes the native library resolvable by its name.
                SQLitePCL.Batteries_V2.Init();
                sqlite3_auto_extension((IntPtr)(delegate* unmanaged[Cdecl]<IntPtr, IntPtr, IntPtr, int>)&RegisterFunctions);
                _installed = true;
            }
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static int RegisterFunctions(IntPtr db, IntPtr errorMessage, IntPtr api)
        {
            // Every database of the connection, attached ones too, is keyed with SQLCipher's scheme.
            sqlite3mc_config(db, "default:cipher", CodecTypeSqlCipher);
            sqlite3mc_config_cipher(db, "sqlcipher", "default:legacy", SqlCipherVersion);
            return sqlite3_create_function_v2(db, "sqlcipher_export", -1, SqliteUtf8, IntPtr.Zero,
                (IntPtr)(delegate* unmanaged[Cdecl]<IntPtr, int, IntPtr*, void>)&Export, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static void Export(IntPtr context, int argumentCount, IntPtr* arguments)
        {
            try
            {
                var db = sqlite3_context_db_handle(context);
                var target = Marshal.PtrToStringUTF8(sqlite3_value_text(arguments[0]));
                var source = argumentCount > 1 ? Marshal.PtrToStringUTF8(sqlite3_value_text(arguments[1])) : "main";
                Export(db, Quote(source), Quote(target));
            }
            catch (Exception exception)
            {
                sqlite3_result_error(context, exception.Message, -1);
            }
        }

        /// <summary>
        /// Tables first, then their rows, the sequence counters, indexes, views and triggers, each
        /// created in the target schema from the source's own CREATE text.
        /// </summary>
        private static void Export(IntPtr db, string source, string target)
        {
            var master = source + ".sqlite_master";
            // Tables whose CREATE text starts CREATE VIRTUAL TABLE are not picked up here, so
            // virtual tables are not carried over. SQLCipher's own sqlcipher_export copies their
            // definitions too.
            var tables = Query(db, "SELECT name, sql FROM " + master + " WHERE type = 'table' AND name NOT LIKE 'sqlite_%' AND sql NOT NULL AND sql LIKE 'CREATE TABLE %'");
            foreach (var table in tables)
            {
                Execute(db, "CREATE TABLE " + target + "." + table[1].Substring("CREATE TABLE ".Length));
            }

            foreach (var table in tables)
            {
                Execute(db, "INSERT INTO " + target + "." + Quote(table[0]) + " SELECT * FROM " + source + "." + Quote(table[0]));
            }

            if (Query(db, "SELECT name FROM " + master + " WHERE name = 'sqlite_sequence'").Count > 0)
            {
                Execute(db, "DELETE FROM " + target + ".sqlite_sequence");
                Execute(db, "INSERT INTO " + target + ".sqlite_sequence SELECT * FROM " + source + ".sqlite_sequence");
            }

            foreach (var prefix in new[] { "CREATE INDEX ", "CREATE UNIQUE INDEX ", "CREATE VIEW ", "CREATE TRIGGER " })
            {
                foreach (var row in Query(db, "SELECT name, sql FROM " + master + " WHERE sql LIKE '" + prefix + "%'"))
                {
                    Execute(db, prefix + target + "." + row[1].Substring(prefix.Length));
                }
            }
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        private static void Execute(IntPtr db, string sql)
        {
            IntPtr error;
            if (sqlite3_exec(db, sql, IntPtr.Zero, IntPtr.Zero, out error) != SqliteOk)
            {
                throw new InvalidOperationException(TakeError(error));
            }
        }

        private static List<string[]> Query(IntPtr db, string sql)
        {
            var rows = new List<string[]>();
            var handle = GCHandle.Alloc(rows);
            try
            {
                IntPtr error;
                if (sqlite3_exec(db, sql, (IntPtr)(delegate* unmanaged[Cdecl]<IntPtr, int, IntPtr*, IntPtr*, int>)&AddRow, GCHandle.ToIntPtr(handle), out error) != SqliteOk)
                {
                    throw new InvalidOperationException(TakeError(error));
                }
            }
            finally
            {
                handle.Free();
            }

            return rows;
        }

        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvCdecl) })]
        private static int AddRow(IntPtr state, int columnCount, IntPtr* values, IntPtr* names)
        {
            var row = new string[columnCount];
            for (var i = 0; i < columnCount; i++)
            {
                row[i] = Marshal.PtrToStringUTF8(values[i]);
            }

            ((List<string[]>)GCHandle.FromIntPtr(state).Target).Add(row);
            return 0;
        }

        private static string TakeError(IntPtr error)
        {
            var message = Marshal.PtrToStringUTF8(error);
            sqlite3_free(error);
            return message;
        }

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern int sqlite3mc_config(IntPtr db, [MarshalAs(UnmanagedType.LPUTF8Str)] string parameter, int value);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern int sqlite3mc_config_cipher(IntPtr db, [MarshalAs(UnmanagedType.LPUTF8Str)] string cipher, [MarshalAs(UnmanagedType.LPUTF8Str)] string parameter, int value);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern int sqlite3_auto_extension(IntPtr entryPoint);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern int sqlite3_create_function_v2(IntPtr db, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, int argumentCount, int textEncoding,
            IntPtr state, IntPtr function, IntPtr step, IntPtr final, IntPtr destroy);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr sqlite3_context_db_handle(IntPtr context);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr sqlite3_value_text(IntPtr value);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern void sqlite3_result_error(IntPtr context, [MarshalAs(UnmanagedType.LPUTF8Str)] string message, int length);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern int sqlite3_exec(IntPtr db, [MarshalAs(UnmanagedType.LPUTF8Str)] string sql, IntPtr callback, IntPtr state, out IntPtr error);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern void sqlite3_free(IntPtr pointer);
    }
}
