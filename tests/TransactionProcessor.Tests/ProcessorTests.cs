/*
 * Runs Processor.Main against a fresh temporary root and checks what it leaves behind: the report
 * files, the state of the pending and processed folders, and console output. Each test builds the
 * root with Root, puts CSV files in pending, runs Main once with the root path, and then reads the
 * reports or folders.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace TransactionProcessor.Tests
{
    public class ProcessorTests
    {
        private const string Header = "customer code,value\n";

        // Makes a root with pending, processed and reports and writes the given CSVs into pending.
        private static string Root(params string[] namesAndContents)
        {
            // The invariant culture formats currency with ¤ and puts negatives in parentheses,
            // which the expected report text depends on.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // A random folder name keeps each test's files apart.
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            foreach (string dir in new[] { "pending", "processed", "reports" })
            {
                Directory.CreateDirectory(Path.Combine(root, dir));
            }
            // Arguments come in name, content pairs, so an odd count would index past the end.
            for (int i = 0; i < namesAndContents.Length; i += 2)
            {
                File.WriteAllText(Path.Combine(root, "pending", namesAndContents[i]), namesAndContents[i + 1]);
            }
            return root;
        }

        private static string[] Reports(string root, string kind)
        {
            return Directory.GetFiles(Path.Combine(root, "reports"), "finance_customer_" + kind + "_report-*.txt")
                .Select(File.ReadAllText).ToArray();
        }

        [Fact]
        public void TransactionsReportCarriesTotalsOfEveryFileReadSoFar()
        {
            string root = Root(
                "a.csv", Header + "1001,50.5\n1002,-40\nABC,10\n",
                "b.csv", Header + "1003,20\nX1,5\n\n1002,-10\n1004,abc\n");

            Processor.Main(new[] { root });

            string[] reports = Reports(root, "transactions");
            Assert.Equal(2, reports.Length);
            // Only the cumulative report counts 1001, 1002 and 1003: credits 50.5 + 20 and debits
            // -40 - 10. The skip count of four includes the blank line.
            string last = Assert.Single(reports, r => r.Contains("Total Accounts: 3"));
            Assert.Contains("Total Credits: ¤70.50", last);
            Assert.Contains("Total Debits: (¤50.00)", last);
            Assert.Contains("Skipped Transactions: 4", last);
        }

        [Fact]
        public void AccountsReportNumbersRunningBalancesRoundedAtEachUpdate()
        {
            string root = Root("a.csv", Header + "1001,50.5\n1002,-40\n1001,-10.2\n1003,0.4\n1003,0.4\n1003,0.4\n");

            Processor.Main(new[] { root });

            // The ¤0.00 for 1003, not ¤1.20, shows that each 0.4 is rounded away before the next
            // one is added.
            Assert.Equal("1.  1001 - ¤40.00\n2.  1002 - (¤40.00)\n3.  1003 - ¤0.00\n", Assert.Single(Reports(root, "accounts")));
        }

        [Fact]
        public void FilesAreCopiedToProcessedAndRemovedFromPendingUnlessTheCopyExists()
        {
            string root = Root("a.csv", Header + "1001,5\n", "b.csv", Header + "1002,6\n");
            // With a copy already in processed, b.csv must stay in pending untouched, and its name
            // must appear in the output.
            File.WriteAllText(Path.Combine(root, "processed", "b.csv"), "old");
            StringWriter output = new StringWriter();
            Console.SetOut(output);

            Processor.Main(new[] { root });

            Assert.Equal(Header + "1002,6\n", File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(root, "pending")))));
            Assert.Equal(Header + "1001,5\n", File.ReadAllText(Path.Combine(root, "processed", "a.csv")));
            Assert.Equal("old", File.ReadAllText(Path.Combine(root, "processed", "b.csv")));
            Assert.Contains("b.csv", output.ToString());
        }

        [Fact]
        public void MissingPendingFolderIsReportedWithoutThrowing()
        {
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            // The root is never created, so pending is missing.
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            Processor.Main(new[] { root });

            Assert.Contains(Path.Combine(root, "pending"), output.ToString());
        }
    }
}
