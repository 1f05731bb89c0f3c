/*
 * Holds a user name and an integer session id as settable properties.
 */
using System;

namespace DAL
{
    public class Session
    {
        public string Username { get; set; }
        public Int32 SessionId { get; set; }
    }
}
