/// <summary>
/// Plain person and contact data with no logic; every property is a string, including both
/// bTypeMessage fields, and WebCustomer holds one as PasgoData.
/// </summary>
public class PayAsGo
{
    //--------- General object of person
    public string opener { get; set; }
    public string bFName { get; set; }
    public string bLname { get; set; }
    public string bCompany { get; set; }
    public string bPhone { get; set; }
    public string bMessage { get; set; }
    public string officePhone { get; set; }
    public string cellphone { get; set; }
    public string email { get; set; }
    public string contactPerson { get; set; }
    public string gender { get; set; }

    public string bTypeMessage_Email { get; set; }
    public string bTypeMessage_SMS { get; set; }
}
