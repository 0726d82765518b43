namespace NormeLor.Frame.Core.Services
{
    /// <summary>
    /// 服务基类
    /// </summary>
    public abstract class ServiceBase
    {
    }
}
