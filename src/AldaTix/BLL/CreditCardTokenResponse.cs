/*
 * Holds the result of a token call: status code and error text as strings, with ResultData
 * carrying the token.
 */
namespace AldaTix.BLL
{
    public class CreditCardTokenResponse
    {
        public string StatusCode { get; set; }
        public string ErrorMessage { get; set; }
        public CreditCardTokenResponseData ResultData { get; set; }
    }
    public class CreditCardTokenResponseData
    {
        public string Token { get; set; }
    }
}
