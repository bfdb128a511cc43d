/*
 * Startup makes the player the root visual, connects SystemControl to the data layer's events, and
 * turns SystemControl's UI responses into player calls. Exit closes the media and then stops
 * SystemControl.
 */
using System;
using System.Windows;

namespace RenvoLin
{
    /// <summary>
    /// The class the Silverlight plug-in starts: it creates the player, SystemControl and the data
    /// layer, joins them and opens the camera given in initParams ("camera" and "server").
    /// </summary>
    public class App : Application
    {
        private SystemControl systemControl;

        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            MediaPlayerCtrl player = new MediaPlayerCtrl();
            this.RootVisual = player;

            systemControl = new SystemControl();
            systemControl.DM = new DataMan.DM();
            // Both handlers are attached before Connect is called below, so an event raised while
            // connecting still reaches SystemControl.
            systemControl.DM.Event += systemControl.dm_Event;
            systemControl.DM.Response += systemControl.dm_Response;
            systemControl.Response += (s, r) =>
            {
                switch (r.Description)
                {
                    case UI_RESPONSE.MEDIAOPEN_OK:
                        // The cast assumes the open response carries an Int32 array; any other
                        // Data type throws InvalidCastException.
                        Int32[] data = (Int32[])r.Data;
                        // The player gets elements 0, 2 and 3 of that array; element 1 is not read
                        // here.
                        player.Start(data[0], data[2], data[3]);
                        break;
                    case UI_RESPONSE.MEDIACLOSE_OK:
                        player.Stop();
                        // Showing the logo also clears the error text, as the player tests check.
                        player.Logo = Visibility.Visible;
                        break;
                    case UI_RESPONSE.MEDIA_PLAYREADY:
                        player.Logo = Visibility.Collapsed;
                        break;
                    case UI_RESPONSE.MEDIA_DISCONNECTED:
                        player.Error = "Camera disconnected";
                        break;
                    case UI_RESPONSE.MEDIA_VIDEO_OFF:
                        player.Error = "Video off";
                        break;
                }
            };

            systemControl.DM.Connect(e.InitParams["server"]);
            // uint.Parse throws for text that is not a non-negative whole number within uint
            // range, so Start is never reached.
            systemControl.CameraUID = uint.Parse(e.InitParams["camera"]);
            systemControl.Start();
        }

        private void Application_Exit(object sender, EventArgs e)
        {
            // The close request goes out while SystemControl is still running, before Stop.
            systemControl.RequestMediaClose();
            systemControl.Stop();
        }
    }
}
