/*
 * Holds the fields of a card token request: terminal and shop numbers, user and password, card
 * number, expiry as text, and one flag.
 */
namespace AldaTix.BLL
{
    public class CreditCardTokenRequest
    {
        public string terminalNumber { get; set; }
        public string user { get; set; }
        public string password { get; set; }
        public string shopNumber { get; set; }
        public string creditCard { get; set; }
        public string creditCardDateMmYy { get; set; }
        public bool addFourDigits { get; set; }
    }
}
