namespace DreadHunger.Models
{
    public class Response
    {
        public int Code { get; set; }
        /// <summary>
        /// Stays null until assigned, since no default value is given.
        /// </summary>
        public string Message { get; set; }
    }
}
