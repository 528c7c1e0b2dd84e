/*
 * Holds the string names for broker connection settings, such as the broker URL, application id,
 * user name, password and client data. The fields are static but not readonly or const, so any
 * code can reassign a name at run time.
 */
namespace Welrano.Client.IO
{
    public sealed class IIOBrokerConnectionProperties
    {
        public static string BROKER_URL = "broker_url";
        public static string LB_ENABLED = "lb_enabled";
        public static string FT_ENABLED = "ft_enabled";
        public static string IS_RECOVERING = "is_recovering";
        public static string APPID = "appid";
        public static string USERNAME = "username";
        public static string PASSWORD = "password";
        public static string CLIENT_DATA = "client_data";
        public static string CLIENT_PARMS = "client_parms";
        public static string CLIENT_CREDS = "client_credentials";
        public static string CLIENT_AUTH_SPI_ENABLED = "client_auth_spi_enabled";
        public static string NETWORK_LINK_PROPERTIES = "network_link_properties";
        public IIOBrokerConnectionProperties()
        {
        }
    }
}
