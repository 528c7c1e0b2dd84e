using System.Runtime.Serialization;
namespace Welrano.Jms
{
    /**
     * Used to send a message with a serialized Object.
     */
    public interface ObjectMessage : Message
    {
        /// <summary>
        /// Only ISerializable objects can be carried in the body.
        /// </summary>
        ISerializable getObject();
        void setObject(ISerializable obj);
    }
}
