namespace Welrano.Jms
{
    /**
     * Used to send a message containing a String.
     */
    public interface TextMessage : Message
    {
        /// <summary>
        /// The whole body is one string, read and written as a unit.
        /// </summary>
        string getText();
        void setText(string text);
    }
}
