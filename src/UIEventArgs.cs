/*
 * Carries a player-facing result from SystemControl to subscribers of its Response event, together
 * with an optional payload and the data layer's own codes.
 */
namespace RenvoLin
{
    using System;

    public class UIEventArgs : EventArgs
    {
        private object cmd;
        private object data;
        private UI_RESPONSE description;
        private DataMan.ResponseCode responseCode;
        private DataMan.EventCode eventCode;
        private DataMan.Description subDescription;

        public UIEventArgs()
        {
        }

        /// <summary>
        /// Wraps a data-layer response. ResponseCode and the data layer's Description are copied,
        /// Description is set to UI_RESPONSE.None, and EventCode keeps its default.
        /// </summary>
        public UIEventArgs(DataMan.DeviceEventArgs e)
        {
            this.Description = UI_RESPONSE.None;
            this.ResponseCode = e.ResponseCode;
            this.SubDescription = e.Description;
        }

        public object Cmd
        {
            get { return cmd; }
            set { cmd = value; }
        }

        /// <summary>
        /// An untyped payload. For MEDIAOPEN_OK it is an Int32 array of camera ID, codec, width and
        /// height.
        /// </summary>
        public object Data
        {
            get { return data; }
            set { data = value; }
        }

        public UI_RESPONSE Description
        {
            get { return description; }
            set { description = value; }
        }

        public DataMan.ResponseCode ResponseCode
        {
            get { return responseCode; }
            set { responseCode = value; }
        }

        public DataMan.EventCode EventCode
        {
            get { return eventCode; }
            set { eventCode = value; }
        }

        public DataMan.Description SubDescription
        {
            get { return subDescription; }
            set { subDescription = value; }
        }
    }
}
