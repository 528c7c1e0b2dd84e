/*
 * Carries a failover state integer and three string-array URL lists (redundant, local and
 * standby), each with a getter and setter, plus a text summary.
 */
namespace Welrano.Client.Mgram
{
    public interface IFailoverStatusNotificationHandle
    {
	
	
        int getState ();
        void setState (int val);
	
        string[] getRedundantURLs ();
        void setRedundantURLs (string[] val);
	
        string[] getLocalURLs ();
        void setLocalURLs (string[] val);
	
        string[] getStandbyURLs();
        void setStandbyURLs (string[] val);

        string summaryString ();
    }
}
