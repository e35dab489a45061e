/*
 * Drives SqLiteIMessageProcessor directly with metadata and timing calls, then opens the .db3 file
 * it created and queries its tables. The processor is built while the current directory points at
 * a fresh folder, which is where the test then finds the single database file; the directory is
 * restored straight afterwards. Rows flattens each result row to pipe-joined text with nulls as
 * empty strings, so whole tables compare as string arrays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Data.Sqlite;
using NetPerf.Client;
using NetPerf.Common;
using NetPerf.Common.Instrumentation;
using Xunit;

namespace NetPerf.Tests
{
    public class SqLiteTests
    {
        [Fact]
        public void ProcessorStoresMetadataOnceAndTimingEventsInDb3File()
        {
            var factory = new InstrumentFactory();
            var assemblyId = factory.RegisterAssembly("Sample, Version=1.0.0.0", "ABCD", HashAlgorithm.SHA512);
            var moduleId = factory.RegisterModule(assemblyId, "Sample.exe");
            var typeId = factory.RegisterType(moduleId, "Sample.Box`1", null, new[] { "T" });
            var plainId = factory.RegisterMethod(typeId, "System.Void Sample.Box`1::Run()");
            var genericId = factory.RegisterMethod(typeId, "T Sample.Box`1::Get<U>()", null, null, null, new[] { "U" });
            var fileId = factory.RegisterSourceFile(moduleId, "/src/Box.cs", new byte[] { 1, 171 }, "SHA1", "CSharp");
            var pointId = factory.RegisterPoint(plainId, fileId, 10, 9, 10, 30);
            // A module without source files, as instrumenting withoutsymbols gives.
            var otherModuleId = factory.RegisterModule(assemblyId, "Other.dll");
            var otherId = factory.RegisterMethod(factory.RegisterType(otherModuleId, "Other.Thing"), "System.Void Other.Thing::Go()");
            ErrorTuple error;
            // This one metadata string is registered twice below, and the InstrumentationData
            // count later expects a single row.
            var metadata = factory.GetMetadataForAssembly(assemblyId, out error);
            var folder = TestFiles.NewFolder();
            var previous = Environment.CurrentDirectory;
            SqLiteIMessageProcessor processor;
            try
            {
                // The database is created where the current directory points at construction; the
                // finally block restores the directory whatever happens.
                Environment.CurrentDirectory = folder;
                processor = new SqLiteIMessageProcessor();
            }
            finally
            {
                Environment.CurrentDirectory = previous;
            }

            processor.RegisterMetadata("Sample", metadata);
            // The same metadata again: stored once.
            processor.RegisterMetadata("Sample", metadata);
            processor.OnNewProcess(42, 1000, 1, "sample", "box");
            processor.OnNewThread(42, 2, 7, "main");
            processor.OnNewAssembly(42, 3, "Sample, Version=1.0.0.0");
            // The method, point and generic events share thread 7 and use rising timestamps 4 to
            // 8.
            processor.OnMethodEntered(42, moduleId, 7, 4, plainId);
            processor.OnPointHit(42, moduleId, 7, 5, pointId);
            processor.OnMethodExited(42, moduleId, 7, 6, plainId);
            // Class types come first, then method types; the enter and exit calls pass equal
            // lists, and the generic-parameter table below expects one row per distinct list.
            processor.OnGenericMethodEntered(42, moduleId, 7, 7, genericId, new[] { "System.Int32" }, new[] { "System.String", "System.Double" });
            processor.OnGenericMethodExited(42, moduleId, 7, 8, genericId, new[] { "System.Int32" }, new[] { "System.String", "System.Double" });
            processor.Stop(42, 9);

            // Exactly one database file must exist in the folder.
            var file = Directory.GetFiles(folder, "*.db3").Single();
            // Opened read-only with pooling off, so closing the connection really releases the
            // file.
            using (var db = new SqliteConnection("Data Source=" + file + ";Mode=ReadOnly;Pooling=False"))
            {
                db.Open();
                Assert.Equal(new[] { "42|1000|sample|box" }, Rows(db, "select ProcessId, TicksPerSecond, ProcessName, MachineName from TimingProcess"));
                Assert.Equal(new[] { "42|7|main" }, Rows(db, "select ProcessId, ThreadId, ThreadName from TimingThread"));
                Assert.Equal(new[] { "Sample, Version=1.0.0.0" }, Rows(db, "select AssemblyIdentity from TimingAssembly"));
                Assert.Equal(new[] { moduleId + "|" + pointId + "|7|5" }, Rows(db, "select ModuleId, PointId, ThreadId, TimeStamp from TimingPoint"));
                // Plain methods leave both type columns empty through the left joins; Enter reads
                // 1 for entry and 0 for exit, and ordering by rowid keeps insertion order.
                Assert.Equal(
                    new[]
                    {
                        plainId + "|" + moduleId + "|1|||4",
                        plainId + "|" + moduleId + "|0|||6",
                        genericId + "|" + moduleId + "|1|System.Int32|System.String,System.Double|7",
                        genericId + "|" + moduleId + "|0|System.Int32|System.String,System.Double|8"
                    },
                    Rows(db, "select m.MethodId, m.ModuleId, m.Enter, c.Types, t.Types, m.TimeStamp from TimingMethod m " +
                             "left join TimingGenericParameters c on c.GenericParameterId = m.ClassTypes " +
                             "left join TimingGenericParameters t on t.GenericParameterId = m.MethodTypes order by m.rowid"));
                // Two distinct lists get ids 1 and 2, each stored once although each is used
                // twice; several types in one list are joined by a comma.
                Assert.Equal(new[] { "1|System.Int32", "2|System.String,System.Double" }, Rows(db, "select GenericParameterId, Types from TimingGenericParameters"));
                // One InstrumentationData row, despite two registrations of the same metadata.
                Assert.Equal(new[] { "1" }, Rows(db, "select count(*) from InstrumentationData"));
                // Both modules of the assembly are stored, including the one without source files.
                Assert.Equal(new[] { moduleId + "|Sample.exe", otherModuleId + "|Other.dll" }, Rows(db, "select id, name from InstrumentationModuleData order by rowid"));
                // The hash is stored as hex text, as in the serializer round trip.
                Assert.Equal(new[] { fileId + "|/src/Box.cs|01AB" }, Rows(db, "select id, uri, hash from InstrumentationSourceFileData"));
                Assert.Equal(new[] { "Sample.Box`1", "Other.Thing" }, Rows(db, "select signature from InstrumentationTypeData order by rowid"));
                Assert.Equal(
                    new[] { plainId + "|System.Void Sample.Box`1::Run()", genericId + "|T Sample.Box`1::Get<U>()", otherId + "|System.Void Other.Thing::Go()" },
                    Rows(db, "select id, signature from InstrumentationMethodData order by rowid"));
                Assert.Equal(new[] { pointId + "|" + fileId + "|10|9|10|30" }, Rows(db, "select id, sourceFileId, startLine, startColumn, endLine, endColumn from InstrumentationPointData"));
            }
        }

        /// <summary>
        /// Queues enough timing events that the saver is still writing when a second metadata
        /// string arrives; both modules and all events must end up in the database.
        /// </summary>
        [Fact]
        public void MetadataRegisteredWhileTheSaverWritesIsStoredWithEveryEvent()
        {
            // Two separate factories, so each metadata string describes its own assembly with one
            // module.
            var metadata = new string[2];
            for (int i = 0; i < metadata.Length; i++)
            {
                var factory = new InstrumentFactory();
                var assemblyId = factory.RegisterAssembly("Sample" + i, "AB", HashAlgorithm.SHA512);
                factory.RegisterMethod(factory.RegisterType(factory.RegisterModule(assemblyId, "Sample" + i + ".dll"), "Sample.Thing"), "System.Void Sample.Thing::Go()");
                ErrorTuple error;
                metadata[i] = factory.GetMetadataForAssembly(assemblyId, out error);
            }
            var folder = TestFiles.NewFolder();
            var previous = Environment.CurrentDirectory;
            // Switched only around construction, which is when the database location is taken.
            Environment.CurrentDirectory = folder;
            var processor = new SqLiteIMessageProcessor();
            Environment.CurrentDirectory = previous;

            processor.RegisterMetadata("Sample0", metadata[0]);
            // 20000 entries with timestamps 0 to 19999, so that a write is still running at the
            // journal check below.
            for (int i = 0; i < 20000; i++)
                processor.OnMethodEntered(42, 1, 7, i, 1);
            // The saver's transaction holds a journal file open while it writes the events.
            var journal = Directory.GetFiles(folder, "*.db3").Single() + "-journal";
            // Waits up to 10 seconds for the journal file; its presence shows that a write
            // transaction is open when the second metadata is registered.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(journal), 10000));
            processor.RegisterMetadata("Sample1", metadata[1]);
            // Stop is called after the second registration, and the queries afterwards expect all
            // 20000 entries and both modules.
            processor.Stop(42, 20000);

            // The database path is the journal path with its suffix removed.
            using (var db = new SqliteConnection("Data Source=" + journal.Replace("-journal", string.Empty) + ";Mode=ReadOnly;Pooling=False"))
            {
                db.Open();
                Assert.Equal(new[] { "20000" }, Rows(db, "select count(*) from TimingMethod"));
                Assert.Equal(new[] { "Sample0.dll", "Sample1.dll" }, Rows(db, "select name from InstrumentationModuleData order by rowid"));
            }
        }

        /// <summary>
        /// Each value is turned into text with ToString, so numbers compare as their text; for
        /// example, the process row reads "42|1000|sample|box".
        /// </summary>
        private static List<string> Rows(SqliteConnection db, string sql)
        {
            var rows = new List<string>();
            using (var command = db.CreateCommand())
            {
                command.CommandText = sql;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetValue(i) is DBNull ? string.Empty : reader.GetValue(i).ToString())));
                    }
                }
            }
            return rows;
        }
    }
}
