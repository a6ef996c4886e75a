/*
 * Holds the service name, also used as the status pipe's name.
 */
namespace IxviTra.Adapter.MsgToSIServer
{
    public class ApplictStatic
    {
        //服务名称
        public const string ServerName = "SI.HL7.MsgToSIServer";
    }
    
}
