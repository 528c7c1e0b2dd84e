/*
 * Publish-subscribe destination identified by its topic name.
 */
namespace Welrano.Jms
{
    public interface Topic : Destination
    {
        string getTopicName();
        string toString();
    }
}
