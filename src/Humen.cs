/// <summary>
/// Plain form data with no logic, held by WebCustomer as HumanData; the empty constructor sets
/// nothing, so every string starts null and both bools start false. All properties are strings
/// except bIU_NoUrgentIssue and chkMarkTasritMurchav, so the other bIU_ fields hold text, not
/// flags. Contact people come as three fixed numbered pairs of full name and position, and phones
/// as bIU_Tel1 to bIU_Tel3, with no lists, so a fourth needs new properties. The MR_ fields are
/// strings too, and nothing here checks a value or ties fields together.
/// </summary>
public class Humen
{
	public Humen()
	{  
	}

    public string opener { get; set; }
    public string bFName { get; set; }
    public string bLname { get; set; }
    public string bPhoneGeneral { get; set; }
    public string bPhoneHome { get; set; }
    public string bPhoneCellular { get; set; }
    public string bCompany { get; set; }
    public string bMessage { get; set; }
    public string bForWhoMessage { get; set; }
    public string bReject { get; set; }
    public string bProductIntersting { get; set; }
    public string bServiceIntersting { get; set; }
    public string bIsUrgent { get; set; }
    public string bAddress { get; set; }
    public string bArea { get; set; }
    public string bZip { get; set; }
    public string bEmail { get; set; }
    public string bID { get; set; }
    public string bHowYouRichUs { get; set; }
   //-----------------

    public string bHourForCall { get; set; }
    public string bIU_death { get; set; }
    public string bIU_Urgent { get; set; }
    public string bIU_MeetingCancel { get; set; }
    public string bIU_Angry { get; set; }
    public string bIU_CallFromCourt { get; set; }
    public string bIU_ShikulDaat { get; set; }
    public bool bIU_NoUrgentIssue { get; set; }
    public string bIU_Tel1 { get; set; }
    public string bIU_Tel2 { get; set; }
    public string bIU_Tel3 { get; set; }
    public bool chkMarkTasritMurchav { get; set; }

    //-----------STEP 2

    //----------- Deatiles about contact-person In upper levels of the company
    public string Contact_fullname1 { get; set; }
    public string Contact_position1 { get; set; }

    public string Contact_fullname2 { get; set; }
    public string Contact_position2 { get; set; }
    public string Contact_fullname3 { get; set; }
    public string Contact_position3 { get; set; }
    //--------------------------------------

    public string MR_email { get; set; }
    public string MR_SMS { get; set; }
    public string MR_FACEBOOK { get; set; }
    public string MR_TWITER { get; set; }

    public string MR_MailForHour { get; set; }
    public string MR_Hour { get; set; }
}
