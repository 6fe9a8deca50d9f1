namespace Twiggery
{
    using System;

    /// <summary>
    /// Remote function added event arguments.
    /// </summary>
    public class RemoteFunctionRegistedArgs : EventArgs
    {
        private string name;
        private string plugin;
        private bool isPublic;

        /// <summary>
        /// Function Key
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Plugin owner name
        /// </summary>
        public string Plugin
        {
            get
            {
                return plugin;
            }
        }

        /// <summary>
        /// Is it a publicly function
        /// </summary>
        public bool IsPublic
        {
            get
            {
                return isPublic;
            }
        }

        /// <summary>
        /// Initializes a new instance of the RemoteFunctionRegistedArgs class.
        /// </summary>
        /// <param name="_name">Function name</param>
        /// <param name="_plugin">Plugin name</param>
        /// <param name="_ispublic">Is it uses public</param>
        public RemoteFunctionRegistedArgs(string _name, string _plugin, bool _ispublic)
        {
            name = _name;
            plugin = _plugin;
            isPublic = _ispublic;
        }
    }
}
