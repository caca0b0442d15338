/*
 * Reports messages by printing one console line per call in the form "Caption: message", where the
 * method group chooses the caption: Confirm, Information, Error or Warning. Each name has
 * overloads that also take buttons, a default button and a help context. Within a group every
 * overload prints the same line, so callers can switch between overloads without changing the
 * output.
 */
namespace JalveLia.Dialog
{
    public static class TLannenoDialogs
    {
        /// <summary>
        /// Nothing is read back from the user and the method returns void, so a caller cannot
        /// branch on a confirmation.
        /// </summary>
        public static void Confirm(string Msg)
        {
            // The caption is printed before the message, and Msg is written as plain text,
            // not as a format string.
            Console.WriteLine("{0}: {1}", "Confirm", Msg);
        }
    
        public static void Confirm(string Msg, int Buttons)
        {
            Console.WriteLine("{0}: {1}", "Confirm", Msg);
        }
        
        public static void Confirm(string Msg, int Buttons, string DefaultButton)
        {
            Console.WriteLine("{0}: {1}", "Confirm", Msg);
        }
        
        public static void Confirm(string Msg, int Buttons, string DefaultButton, int HelpCtx)
        {
            Console.WriteLine("{0}: {1}", "Confirm", Msg);
        }
        
        public static void Inform(string Msg)
        {
            Console.WriteLine("{0}: {1}", "Information", Msg);
        }
        
        public static void Inform(string Msg, int Buttons)
        {
            Console.WriteLine("{0}: {1}", "Information", Msg);
        }
        
        public static void Inform(string Msg, int Buttons, string DefaultButton)
        {
            Console.WriteLine("{0}: {1}", "Information", Msg);
        }
        
        public static void Inform(string Msg, int Buttons, string DefaultButton, int HelpCtx)
        {
            Console.WriteLine("{0}: {1}", "Information", Msg);
        }

        /// <summary>
        /// Prints under the Information caption for every MsgType value, so its output matches
        /// Inform.
        /// </summary>
        public static void MessageDlg(TMsgDlgType MsgType, string Msg, int Buttons, string DefaultButton, int HelpCtx)
        {
            Console.WriteLine("{0}: {1}", "Information", Msg);
        }
        
        /// <summary>
        /// Error messages go to standard output like the others, not to standard error.
        /// </summary>
        public static void ShowError(string Msg)
        {
            Console.WriteLine("{0}: {1}", "Error", Msg);
        }

        public static void ShowError(string Msg, int Buttons)        
        {
            Console.WriteLine("{0}: {1}", "Error", Msg);
        }
        
        public static void ShowError(string Msg, int Buttons, string DefaultButton)        
        {
            Console.WriteLine("{0}: {1}", "Error", Msg);
        }
        
        public static void ShowError(string Msg, int Buttons, string DefaultButton, int HelpCtx)        
        {
            Console.WriteLine("{0}: {1}", "Error", Msg);
        }

        public static void Warn(string Msg)
        {
            Console.WriteLine("{0}: {1}", "Warning", Msg);
        }
        
        public static void Warn(string Msg, int Buttons)
        {
            Console.WriteLine("{0}: {1}", "Warning", Msg);
        }
        
        public static void Warn(string Msg, int Buttons, string DefaultButton)
        {
            Console.WriteLine("{0}: {1}", "Warning", Msg);
        }
        
        public static void Warn(string Msg, int Buttons, string DefaultButton, int HelpCtx)
        {
            Console.WriteLine("{0}: {1}", "Warning", Msg);
        }
    }
}
