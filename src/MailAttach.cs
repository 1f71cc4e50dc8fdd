namespace ObraRo
{
    /// <summary>
    /// Record of one e-mail attachment: its position, file path and name.
    /// </summary>
    public class MailAttach
    {
        public int position;
        public string path;
        public string name;
    }
}
