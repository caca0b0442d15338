namespace JalveLia.Dialog
{
    public static class TLannenoDialogs
    {
        public static void Confirm(string Msg)
        {
            // The second argument is a format argument, not a caption; it is printed only if Msg
            // contains "{0}", and braces in Msg can make WriteLine throw a FormatException.
            Console.WriteLine(Msg, "Confirm");
        }
    
        /// <summary>
        /// Buttons, DefaultButton and HelpCtx are ignored in every overload, and nothing is
        /// returned, so callers cannot read a user choice.
        /// </summary>
        public static void Confirm(string Msg, int Buttons)
        {
            Console.WriteLine(Msg, "Confirm");
        }
        
        public static void Confirm(string Msg, int Buttons, string DefaultButton)
        {
            Console.WriteLine(Msg, "Confirm");
        }
        
        public static void Confirm(string Msg, int Buttons, string DefaultButton, int HelpCtx)
        {
            Console.WriteLine(Msg, "Confirm");
        }
        
        public static void Inform(string Msg)
        {
            Console.WriteLine(Msg, "Information");
        }
        
        public static void Inform(string Msg, int Buttons)
        {
            Console.WriteLine(Msg, "Information");
        }
        
        public static void Inform(string Msg, int Buttons, string DefaultButton)
        {
            Console.WriteLine(Msg, "Information");
        }
        
        public static void Inform(string Msg, int Buttons, string DefaultButton, int HelpCtx)
        {
            Console.WriteLine(Msg, "Information");
        }

        /// <summary>
        /// MsgType is ignored and the message is printed like Inform.
        /// </summary>
        public static void MessageDlg(TMsgDlgType MsgType, string Msg, int Buttons, string DefaultButton, int HelpCtx)
        {
            Console.WriteLine(Msg, "Information");
        }
        
        public static void ShowError(string Msg)
        {
            Console.WriteLine(Msg, "Error");
        }

        public static void ShowError(string Msg, int Buttons)        
        {
            Console.WriteLine(Msg, "Error");
        }
        
        public static void ShowError(string Msg, int Buttons, string DefaultButton)        
        {
            Console.WriteLine(Msg, "Error");
        }
        
        public static void ShowError(string Msg, int Buttons, string DefaultButton, int HelpCtx)        
        {
            Console.WriteLine(Msg, "Error");
        }

        public static void Warn(string Msg)
        {
            Console.WriteLine(Msg, "Warning");
        }
        
        public static void Warn(string Msg, int Buttons)
        {
            Console.WriteLine(Msg, "Warning");
        }
        
        public static void Warn(string Msg, int Buttons, string DefaultButton)
        {
            Console.WriteLine(Msg, "Warning");
        }
        
        public static void Warn(string Msg, int Buttons, string DefaultButton, int HelpCtx)
        {
            Console.WriteLine(Msg, "Warning");
        }
    }
}
