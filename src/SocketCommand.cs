/*
 * Carries one message's data object and protcol string, stamped with arrivalTime when constructed.
 */
using Newtonsoft.Json.Linq;
using BrivaVo.Common.Utility;
using System;

namespace BrivaVo.Common
{
    public class SocketCommand
    {
        public object? data = null;
        public string protcol = string.Empty;
        public DateTimeOffset arrivalTime = DateTimeOffset.Now;

        public SocketCommand() { }
    }
}
