using System;

namespace VeldaRel.Common.Helper
{
    public class ExceptionHelper
    {
        /// <summary>
        /// The message of the innermost exception, which names the real cause shown to the user.
        /// </summary>
        public static string GetErrorMessage(Exception ex)
        {
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            return ex.Message;
        }
    }
}
