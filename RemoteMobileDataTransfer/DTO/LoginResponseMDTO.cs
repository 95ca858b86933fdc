/*
 * Login reply with the session id, the allowed feature ids and the service-order approval count.
 */
using System.Collections.Generic;

namespace RemoteMobileDataTransfer.DTO
{
    public class LoginResponseMDTO
    {
        public string SessionId { get; set; }
        public List<int> IdsFuncionalidadesPermitidas { get; set; }
        public int NumeroDeAprovacoesDaOS { get; set; }
    }
}
