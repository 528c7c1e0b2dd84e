/*
 * Declares read-only accessors for the JMS version and the provider's name and version, each as a
 * string and as major and minor integers.
 */
namespace Welrano.Jms {
  public interface ConnectionMetaData 
  {
    string getJMSVersion();
    int getJMSMajorVersion();
    int getJMSMinorVersion();
    string getJMSProviderName();
    string getProviderVersion();
    int getProviderMajorVersion();
    int getProviderMinorVersion();
  }
}
