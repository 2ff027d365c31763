/*
 * Thrown by FtpCmd when both user name and password are null or empty.
 */
using System;

namespace Lib.Transfer
{
    public sealed class UserAndPasswordIsNullException:Exception
    {
        public UserAndPasswordIsNullException()
        {
        }
    }
}
