/*
 * Collects validation failures as a list of BrokenRulesModel entries and joins their messages into
 * single strings. Subclasses implement CheckBrokenRules to fill the list through addBrokenRule,
 * and callers then read one of the joined forms or pass the whole list to ErrorLog.logError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RevitPlugin.Base
{
    internal abstract class BaseClass : List<BrokenRulesModel>
    {
        public BaseClass() { }
        public BaseClass(IEnumerable<BrokenRulesModel> pItems) : base(pItems) { }

        public void addBrokenRule(string Message, ErrorTypeEnums ErrorType)
        {
            this.Add(new BrokenRulesModel(ErrorType, Message));
        }
        public void addBrokenRule(string Message)
        {
            this.Add(new BrokenRulesModel(ErrorTypeEnums.General, Message));
        }
        public string getBrokenRulesMessagesWithComma()
        {
            StringBuilder sb = new StringBuilder();

            this.ForEach(m => {
                sb.Append(m.Message + ",");
            });
            return sb.ToString().TrimEnd(',');
        }
        public string getBrokenRulesMessagesWithEnter()
        {
            StringBuilder sb = new StringBuilder();

            this.ForEach(m =>
                {
                    sb.Append(m.Message + "\n");
                });
            return sb.ToString().TrimEnd('\n');
        }
        public string getBrokenRulesWithComma()
        {
            StringBuilder sb = new StringBuilder();

            this.ForEach(m =>
            {
                // Each entry adds the message, a space and comma, the error type, and another
                // space and comma. TrimEnd removes only the final comma, so one entry "A" gives "A
                // ,General " with a trailing space.
                sb.Append(m.Message + " ," + m.ErrorType.ToString() + " ,");
            });
            return sb.ToString().TrimEnd(',');
        }
        public abstract void CheckBrokenRules();

    }
}
