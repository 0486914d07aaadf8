/*
 * Maps numeric or enum error values to text codes by adding a fixed offset, and maps text codes
 * back by parsing them and subtracting it. Static helpers fall back to the raw number when no
 * provider is given. The generic subclass adds typed conversions for one enum.
 */
using System;

namespace PelsaRex.LibX.Core
{
    /// <summary>
    /// ErrorCodeProvider
    /// </summary>
    public class ErrorCodeProvider : IErrorCodeProvider
    {
        /// <summary>
        /// The offset is added on the way out and subtracted on the way in, so the two directions
        /// undo each other: with offset 1000, code 5 gives "1005" and "1005" gives 5.
        /// </summary>
        readonly int Offset;

        /// <summary>
        /// ctor
        /// </summary>
        public ErrorCodeProvider(int offset = 0)
        {
            Offset = offset;
        }

        /// <summary>
        /// 取得錯誤代碼
        /// </summary>
        public string GetErrorCode(int code)
        {
            return (code + Offset).ToString();
        }

        /// <summary>
        /// 取得錯誤代碼
        /// </summary>
        public string GetErrorCode(Enum error)
        {
            // The enum is converted through its numeric value, so names play no part.
            return GetErrorCode(Convert.ToInt32(error));
        }

        /// <summary>
        /// 取得錯誤代碼(文字轉換到代碼)
        /// </summary>
        public int GetErrorValue(string errorCode)
        {
            // Null or empty text gives 0; any other text must be an integer, or int.Parse throws.
            if (!string.IsNullOrEmpty(errorCode))
                return int.Parse(errorCode) - Offset;
                
            return 0;
        }

        /// <summary>
        /// 取得錯誤代碼
        /// </summary>
        public static string? GetErrorCode(IErrorCodeProvider? provider
            , Enum error)
        {
            // With no provider, the code is the plain number with no offset.
            return provider?.GetErrorCode(error) ??
                Convert.ToInt32(error).ToString();
        }

        /// <summary>
        /// 取得錯誤代碼(文字轉換到代碼)
        /// </summary>
        public static int GetErrorValue(IErrorCodeProvider? provider
            , string error)
        {
            // Without a provider, Convert.ToInt32 parses the text, giving 0 for null.
            return provider?.GetErrorValue(error) ??
                Convert.ToInt32(error);
        }
    }

    /// <summary>
    /// ErrorCodeProviderInt
    /// </summary>
    public class ErrorCodeProvider<T> : ErrorCodeProvider, IErrorCodeProvider<T>
        where T : struct, Enum
    {
        /// <summary>
        /// ctor
        /// </summary>
        public ErrorCodeProvider(int offset = 0) : base(offset)
        {
        }

        /// <summary>
        /// 取得錯誤代碼
        /// </summary>
        public string GetErrorCode(T error)
        {
            return GetErrorCode(Convert.ToInt32(error));
        }

        /// <summary>
        /// 取得錯誤代碼(文字轉換到代碼)
        /// </summary>
        public T GetErrorCode(string error)
        {
            return (T)(object)GetErrorValue(error);
        }

        /// <summary>
        /// 取得錯誤代碼
        /// </summary>
        public static string? GetErrorCode(IErrorCodeProvider<T>? provider, T error)
        {
            return provider?.GetErrorCode(error) ??
                Convert.ToInt32(error).ToString();
        }

        /// <summary>
        /// 取得錯誤代碼(文字轉換到代碼)
        /// </summary>
        public static T GetErrorCode(IErrorCodeProvider<T>? provider, string error)
        {
            // Without a provider, the text is parsed with no offset and cast to T.
            if (provider == null) return (T)(object)GetErrorValue(null, error);

            return provider.GetErrorCode(error);
        }
    }
}
