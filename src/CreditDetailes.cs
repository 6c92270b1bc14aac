/// <summary>
/// Plain card and contact data with no logic: expiry year and month are separate strings, the card
/// type is an int, and nothing here checks any value.
/// </summary>
public class CreditDetailes
{
    //--------------ContactDetails
    public string CompanyName { get; set; }
    public string FullName { get; set; }
    public string CreditNumber { get; set; }
    public string expierdYear { get; set; }
    public string expierdMounth { get; set; }
    public string IdNumber { get; set; }
    public string Address { get; set; }
    public string ContactPerson { get; set; }
    public string ContactPostion { get; set; }
    public string ContactEmail { get; set; }
    public int CreditCardType { get; set; }
}
