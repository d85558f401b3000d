using System;

namespace Fentevia.VCAppBase.Log
{
    /// <summary>
    /// Each member is its own bit, so types can be combined into a mask, for example Info | ERROR =
    /// 0b101.
    /// </summary>
    [Flags]
    public enum LogType
    {
        Info = 0b1, //情報
        WARNING = 0b10, //注意
        ERROR = 0b100   //エラー文章
    }
}
