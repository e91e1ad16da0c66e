/*
 * Exception that carries an integer error code beside its message; ErrorCode returns the code set
 * in the constructor.
 */
using System;

namespace FtpLib
{
   public class FtpException : Exception
   {
      private int _error;

      public FtpException(int error, string message) : base(message)
      {
         _error = error;
      }

      public int ErrorCode
      {
         get
         {
            return _error;
         }
      }
   }
}
