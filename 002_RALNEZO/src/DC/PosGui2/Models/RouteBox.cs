/*
 * Wraps a dialog view model and its window, creating both on the WPF dispatcher thread and
 * forwarding position, settings, start, stop and result calls to the view model. When there is no
 * view model, these members return -1 positions or DialogResults.Error.
 */
using System.Windows;

using Action = System.Action;
using Point = System.Drawing.Point;

using DC.PosGui2.Enums;
using DC.PosGui2.ViewModels;

namespace DC.PosGui2.Models
{
    internal class RouteBox
    {
        public volatile DialogResults DlgResult;
        public DialogViewModel dialogModel;

        public DialogWindow dialogWindow;
        public int LeftPos => dialogModel != null ? dialogModel.LeftPos : -1;
        public int TopPos => dialogModel != null ? dialogModel.TopPos : -1;

        public RouteBox()
        {
            // Both objects are built only when the constructor runs off the dispatcher thread; on
            // the UI thread itself dialogModel stays null, so the members below use their
            // fallbacks.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    dialogModel = new DialogViewModel();
                    dialogWindow = new DialogWindow(dialogModel);
                }));
            }
        }

        /// <summary>
        /// A coordinate of -1 means unset, so the (-1, -1) that GetLocation returns without a model
        /// is ignored here, and so is (100, -1).
        /// </summary>
        public void SetLocation(Point dlgLoc)
        {
            if (dialogModel != null && dlgLoc.X != -1 && dlgLoc.Y != -1)
            {
                dialogModel.TopPos = dlgLoc.Y;
                dialogModel.LeftPos = dlgLoc.X;
            }
        }

        public Point GetLocation()
        {
            var dlgLoc = new Point(-1, -1);
            if (dialogModel != null)
            {
                dlgLoc.Y = dialogModel.TopPos;
                dlgLoc.X = dialogModel.LeftPos;
            }
            return dlgLoc;
        }
        public void SetSettings(PosGUIModel config)
        {
            dialogModel?.SetSettings(config);
        }
        internal void InitInternal()
        {
            dialogModel?.InitInternal();
        }
        internal void Stop()
        {
            dialogModel?.Stop();
        }
        internal DialogResults GetResult()
        {
            return dialogModel != null ? dialogModel.GetResult() : DialogResults.Error;
        }
    }
}
