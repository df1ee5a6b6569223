/*
 * Pairs an account number, kept as raw text, with a whole-number balance.
 */
namespace TransactionProcessor
{
    public class CustomerAccount
    {
        public CustomerAccount()
        {

        }

        public string Number { get; set; }

        public int Balance { get; set; }
    }
}
