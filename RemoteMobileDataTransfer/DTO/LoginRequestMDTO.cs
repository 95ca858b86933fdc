/*
 * Login request from a mobile device: the database, the device name and the credentials.
 */
namespace RemoteMobileDataTransfer.DTO
{
    public class LoginRequestMDTO
    {
        public string DatabaseName { get; set; }
        public string DeviceName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
