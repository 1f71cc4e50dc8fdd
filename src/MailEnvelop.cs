using System;

namespace ObraRo
{
    /// <summary>Class containing the heading information for an e-mail. Body is not included.</summary>
    public class MailEnvelop
    {
        /// <summary>Unique ID of the e-mail</summary>
        public string id; 

        /// <summary>Date the e-mail was sent</summary>
        public DateTime date; 

        /// <summary>From header containing the sender's e-mail address</summary>
        public string from; 

        /// <summary>Subject header</summary>
        public string subject; 

        /// <summary>If true, the e-mail has not been read on the IMAP server</summary>
        public bool unread; 

        /// <summary>Number of attachments</summary>
        public int atts; 
    }
}
