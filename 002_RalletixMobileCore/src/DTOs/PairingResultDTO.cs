namespace Ralletix.Mobile.Core.DTOs
{
    /// <summary>
    /// Class to represent device pairing result
    /// </summary>
    public class PairingResultDTO
    {
        /// <summary>
        /// True when pairing succeeded; Message carries the text that goes with the result.
        /// </summary>
        public bool Success
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }
    }
}
