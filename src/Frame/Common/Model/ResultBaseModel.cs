namespace NormeLor.Frame.Core.Common.Model
{
    /// <summary>
    /// 通用返回结果
    /// </summary>
    public class ResultBaseModel
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// 数值，如有效期（秒）
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 代码，如 token 或群聊 id
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 消息
        /// </summary>
        public string Msg { get; set; }
    }

    /// <summary>
    /// 带返回值的结果
    /// </summary>
    public class ResultBaseModel<T> : ResultBaseModel
    {
        /// <summary>
        /// 返回值
        /// </summary>
        public T Value { get; set; }
    }
}
