/*
 * Groups one lead's data: an id, a bundle type number, card details and two forms, with no logic.
 */
namespace AldaTix
{
    public class WebCustomer
    {
        //--------------- General Deatil---------   
        public int LeadID { get; set; }

        public CreditDetailes credit { get; set; }
        public int BundleType { get; set; }
        
        public Humen HumanData { get; set; }
        public PayAsGo PasgoData { get; set; }

    }
}
