/*
 * Plain data shapes for WhatsApp messages. WhatsappModel carries a recipient, a type and a text
 * body with a URL preview flag; WhatsappTemplateModel names a template with a language code and
 * components, each holding a list of typed text parameters. No logic and no link between the two
 * shapes.
 */
using System.Collections.Generic;

namespace AldaTix
{
    public class WhatsappModel
    {
        public string messaging_product { get; set; }
        public string recipient_type { get; set; }
        public string to { get; set; }
        public string type { get; set; }
        public WhatsappTextModel text { get; set; }
    }
    public class WhatsappTextModel
    {
        public bool preview_url { get; set; }
        public string body { get; set; } 
    }

    // Template
    public class WhatsappTemplateModel
    {
        public string name { get; set; }
        public WhatsappLanguage language { get; set; }
        public List<WhatsappComponent> components { get; set; }
    }
    public class WhatsappLanguage
    {
        public string code { get; set; }
    }
    public class WhatsappComponent
    {
        public string type { get; set; }
        public List<WhatsappParameter> parameters { get; set; }
    }
    public class WhatsappParameter
    {
        public string type { get; set; }
        public string text { get; set; }
    }

}
