/*
 * Exception that carries a LoginFailure reason along with its message. The constructor sets the
 * reason, and the property can change it later.
 */
using System;

namespace BLL
{
    public class LoginException : Exception
    {
        LoginFailure _FailureReason;

        public LoginFailure FailureReason
        {
            get { return _FailureReason; }
            set { _FailureReason = value; }
        }

        public LoginException(string message, LoginFailure failureReason)
            : base(message)
        {
            _FailureReason = failureReason;
        }

    }
}
