/*
 * Main reads each CSV in the pending folder line by line and folds its valid rows into one
 * TransactionsReport and one CustomerAccount list, both kept across all files. After each file it
 * writes two timestamped text reports into reportsDir and copies the file into processedDir.
 * Pending files are deleted only after the loop, and only those whose copy succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic;

namespace TransactionProcessor
{
    internal static class Processor
    {
        /// <summary>
        /// These folder paths are shared by Main and both report writers, and Main may replace the
        /// first three from its argument before anything else reads them.
        /// </summary>
        public static string pendingDir { get; set; } = @"C:\TRANSACTION_PROCESSING\pending";

        public static string processedDir { get; set; } = @"C:\TRANSACTION_PROCESSING\processed";

        public static string reportsDir { get; set; } = @"C:\TRANSACTION_PROCESSING\reports";

        public static string logsDir { get; set; } = @"C:\TRANSACTION_PROCESSING\logs";

        [STAThread]
        public static void Main(string[] args)
        {
            // A first argument is the root folder that holds pending, processed and reports.
            if (args.Length > 0)
            {
                pendingDir = Path.Combine(args[0], "pending");
                processedDir = Path.Combine(args[0], "processed");
                reportsDir = Path.Combine(args[0], "reports");
            }
            // Arithmetic here is checked, so an overflowing counter or a rounded balance outside
            // the Int32 range throws OverflowException, which the catch below does not handle.
            checked
            {
                try
                {
                    // The report and account list are never reset, so each file's report carries
                    // running totals from every file read so far, and only the file name is per
                    // file.
                    TransactionsReport transactionsReport = new TransactionsReport();
                    string[] files = Directory.GetFiles(pendingDir, "*.csv");
                    List<CustomerAccount> customerAccounts = new List<CustomerAccount>();
                    foreach (string fullFileName in files)
                    {
                        int i = 0;
                        // Strips the folder and its separator: for pendingDir C:\T\pending,
                        // C:\T\pending\a.csv gives a.csv.
                        string fileName = fullFileName.Substring(Strings.Len(pendingDir) + 1);
                        StreamReader sr = new StreamReader(Processor.pendingDir + @"\" + fileName);
                        transactionsReport.processedFileName = fileName;
                        // Peek returns -1 at end of stream; i lets the first line, the header,
                        // pass without counting as skipped.
                        while (sr.Peek() > -1)
                        {
                            string[] line = sr.ReadLine().Split(',');
                            if (i != 0)
                            {
                                //ReadLine = custCode, transactionValue
                                string custCode = line[0];
                                // A row with no comma gets an empty value, which IsNumeric
                                // rejects, so the row is skipped instead of failing on line[1].
                                string transactionValue = line.Length > 1 ? line[1] : "";
                                int parseTest;
                                // Only lines whose customer code parses as an Int32 and whose value
                                // is numeric are counted; any other line counts as skipped, but the
                                // code is still kept as text for matching.
                                if (Int32.TryParse(custCode, out parseTest) && Information.IsNumeric(transactionValue))
                                {
                                    bool found = false;
                                    transactionsReport.totalTransactions = transactionsReport.totalTransactions + 1;
                                    // Zero and negative values go to debits, so rows of 40 and -15
                                    // give credits 40 and debits -15.
                                    if (Conversions.ToDouble(transactionValue) > 0d)
                                    {
                                        transactionsReport.totalCredits = transactionsReport.totalCredits + Conversions.ToDouble(transactionValue);
                                    }
                                    else
                                    {
                                        transactionsReport.totalDebits = transactionsReport.totalDebits + Conversions.ToDouble(transactionValue);
                                    }
                                    // Matching is on exact text, so 007 and 7 become separate
                                    // accounts even though both parse to 7.
                                    foreach (CustomerAccount account in customerAccounts)
                                    {
                                        //update balance if customer code exists
                                        if (account.Number == custCode)
                                        {
                                            // Math.Round rounds half to even after every
                                            // transaction: 10 plus 2.5 gives 12, and 10 plus 3.5
                                            // gives 14, so fractions are not carried forward.
                                            account.Balance = (int)Math.Round(account.Balance + Conversions.ToDouble(transactionValue));
                                            found = true;
                                        }
                                    }
                                    if (!found)
                                    {
                                        CustomerAccount newAccount = new CustomerAccount();
                                        newAccount.Number = custCode;
                                        newAccount.Balance = (int)Math.Round(newAccount.Balance + Conversions.ToDouble(transactionValue));
                                        customerAccounts.Add(newAccount);
                                    }
                                }
                                else
                                {
                                    transactionsReport.skippedTransactions = transactionsReport.skippedTransactions + 1;
                                }
                            }
                            i++;
                        }
                        transactionsReport.totalAccounts = customerAccounts.Count;
                        // Closing releases the handle before the file is copied and later deleted.
                        sr.Close();
                        // Reports are written before the copy, so a file whose copy fails still
                        // gets both reports; a missing reportsDir throws here and stops the run
                        // before any deletion.
                        Processor.WriteCustomerTransactionsReport(transactionsReport);
                        Processor.WriteAccountsReport(customerAccounts);
                        try
                        {
                            // The copy fails with IOException when the name already exists in
                            // processed; that is logged, and the file is kept in pending.
                            File.Copy(Path.Combine(Processor.pendingDir, fileName), Path.Combine(Processor.processedDir, fileName));
                        }
                        catch (IOException ex)
                        {
                            Console.WriteLine(ex.Message);
                            // The foreach keeps walking the array it started with; reassigning
                            // files only drops this path from the deletion list.
                            files = Array.FindAll(files, file => file != fullFileName);
                        }
                    }
                    // Deletion waits until every file is processed, so an exception partway leaves
                    // all pending files in place; files whose copy failed are no longer listed.
                    string[] array = files;
                    for (int j = 0; j < array.Length; j++)
                    {
                        string file = array[j];
                        File.Delete(file);
                    }
                }
                catch (DirectoryNotFoundException ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        public static void WriteCustomerTransactionsReport(TransactionsReport report)
        {
            checked
            {
                // Day, month and year are unpadded and followed by ToFileTime, the current time in
                // 100-nanosecond intervals, so calls at different moments get different names.
                string fileName = Processor.reportsDir + @"\finance_customer_transactions_report-" + Conversions.ToString(DateAndTime.Now.Day) + Conversions.ToString(DateAndTime.Now.Month) + Conversions.ToString(DateAndTime.Now.Year) + Conversions.ToString(DateAndTime.Now.ToFileTime()) + ".txt";
                // OpenOrCreate opens an existing file of that name at its start instead of
                // failing.
                using (StreamWriter sw = new StreamWriter(File.Open(fileName, FileMode.OpenOrCreate)))
                {
                    sw.WriteLine("File Processed: " + report.processedFileName);
                    sw.WriteLine("Total Accounts: " + Conversions.ToString(report.totalAccounts));
                    // A value of -1 for the digits and UseDefault options take the current
                    // culture's currency format; debits print as negative amounts.
                    sw.WriteLine("Total Credits: " + Strings.FormatCurrency(report.totalCredits, -1, TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));
                    sw.WriteLine("Total Debits: " + Strings.FormatCurrency(report.totalDebits, -1, TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));
                    sw.WriteLine("Skipped Transactions: " + Conversions.ToString(report.skippedTransactions));
                    sw.WriteLine("Date Processed: " + DateTime.Now.ToShortDateString() + " - " + DateTime.Now.ToShortTimeString());
                }
            }
        }

        public static void WriteAccountsReport(List<CustomerAccount> customerAccounts)
        {
            checked
            {
                // Numbering starts at 1 in the order accounts first appeared, and an empty list
                // still creates an empty file.
                int i = 1;
                string fileName = Processor.reportsDir + @"\finance_customer_accounts_report-" + Conversions.ToString(DateAndTime.Now.Day) + Conversions.ToString(DateAndTime.Now.Month) + Conversions.ToString(DateAndTime.Now.Year) + Conversions.ToString(DateAndTime.Now.ToFileTime()) + ".txt";
                using (StreamWriter sw = new StreamWriter(File.Open(fileName, FileMode.OpenOrCreate)))
                {
                    foreach (CustomerAccount account in customerAccounts)
                    {
                        // Lines read like 1.  1001 - followed by the balance as currency.
                        sw.WriteLine(Conversions.ToString(i) + ".  " + account.Number + " - " + Strings.FormatCurrency(account.Balance, -1, TriState.UseDefault, TriState.UseDefault, TriState.UseDefault));
                        i++;
                    }
                }
            }
        }
    }
}
