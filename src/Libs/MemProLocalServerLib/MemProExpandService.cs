/*
 * Exposes one read-only WCF operation that returns the shared server initialisation status text,
 * so another process can see whether the database is being initialised.
 */
using System.ServiceModel;
using ZenrarenMemProLocalServerLib.ServiceContract;
using ZenrarenMemProLocalServerLib.StaticVariables;

namespace ZenrarenMemProLocalServerLib.ServiceContract
{
    /// <summary>
    /// 本机微服务契约
    /// </summary>
    [ServiceContract]
    public interface IMemProExpandService
    {
        /// <summary>
        /// 服务端初始化状态（初始化数据库时不为空）
        /// </summary>
        [OperationContract]
        string GetServerInitStatus();
    }
}

namespace ZenrarenMemProLocalServer
{
    public class MemProExpandService : IMemProExpandService
    {
        public string GetServerInitStatus()
        {
            return PublicVariables.ServerInitStausStr;
        }
    }
}
