/*
 * Holds the running counts and credit and debit sums that Main fills from every file and the
 * transactions report prints.
 */
namespace TransactionProcessor
{
    public class TransactionsReport
    {
        public string processedFileName { get; set; }

        public int totalAccounts { get; set; }

        public int totalTransactions { get; set; }

        public double totalCredits { get; set; }

        public double totalDebits { get; set; }

        public int skippedTransactions { get; set; }

    }
}
