/*
 * Exception carrying a command's result code and a property bag. Its Data property hides the
 * inherited Exception.Data dictionary rather than replacing it.
 */
using System;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Framework
{
    public class CommandException : Exception
    {
        public CommandException(IPropertyBag data, ResultCode resultCode)
        {
            ResultCode = resultCode;
            Data = data;
        }

        public ResultCode ResultCode { get; set; }

        public IPropertyBag Data { get; set; }
    }
}
