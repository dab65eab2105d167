using System;

namespace Talrodex.Core
{
    /// <summary>
    /// 进度条接口
    /// 用途解耦
    /// </summary>
    public interface IProgress
    {
        /// <summary>
        /// 进度条开始
        /// </summary>
        event EventHandler ProgressStarted;

        /// <summary>
        /// 进度条改变
        /// </summary>
        event EventHandler<Progress> ProgressChanged;

        /// <summary>
        /// 进度条结束
        /// </summary>
        event EventHandler ProgressEnded;
    }
}
