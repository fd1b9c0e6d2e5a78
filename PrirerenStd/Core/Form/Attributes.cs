namespace PrirerenStd.Form.Attributes
{
    using System;

    /// <summary>
    /// The field of a form must be filled.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IfdRequiredAttribute : Attribute
    {
    }

    /// <summary>
    /// The field of a form is a date written in this format (as DateTime.ParseExact reads it), e.g. "dd/MM/yyyy".
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IfdDateAttribute : Attribute
    {
        public IfdDateAttribute(string format)
        {
            this.Format = format;
        }

        public string Format { get; }
    }
}
