/*
 * Drives a PowerPoint slide show through Office interop. Load starts a PowerPoint instance and
 * opens the file, Show runs the show from slide 1, NavigateSlide moves within it, and Unload
 * closes the file and quits PowerPoint. total_slide is taken once at load, while Show and
 * NavigateSlide reread cur_slide from the show after every move. When the caller is not
 * registered, both of them draw a fixed line pattern on the visible slide through DrawMarker.
 * Loaded checks the loaded flag and also whether a show window still responds.
 */
using System;
using System.Linq;
using System.IO;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;

namespace iClicker
{
    public class SlideControl
    {
        /// <summary>
        /// The explicit values allow an int to be cast to a direction; a value outside 0 to 3
        /// matches no case in NavigateSlide, which then only redraws the marker if needed and
        /// rereads the position.
        /// </summary>
        public enum Direction : int
        {
            FirstSlide = 0,
            LastSlide = 1,
            NextSlide = 2,
            PreviousSlide = 3,
        };

        /// <summary>
        /// Both are set by Load and used by every other method without a null check, so Load must
        /// succeed before Show, NavigateSlide, DrawMarker or Unload is called.
        /// </summary>
        Microsoft.Office.Interop.PowerPoint.ApplicationClass application;
        Microsoft.Office.Interop.PowerPoint.Presentation presentation;
        /// <summary>
        /// cur_slide is reread from the show window after each Show and NavigateSlide.
        /// </summary>
        public int total_slide;
        public int cur_slide;
        /// <summary>
        /// Set by Load and cleared by Unload; Loaded tests it before touching the COM objects.
        /// </summary>
        private bool loaded;

        public SlideControl()
        {
            loaded = false;
        }

        /* 
         * This function loads the specified presentation file and shows it.
         */
        public bool Load(string path)
        {
            // A missing file returns false before PowerPoint is started, leaving any earlier state
            // unchanged.
            if (!File.Exists(path))
                return false;
            this.application = new Microsoft.Office.Interop.PowerPoint.ApplicationClass();
            // Opens the file read-only, not untitled and without a document window; the show
            // itself only starts in Show.
            this.presentation = application.Presentations.Open(path, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse);

            this.total_slide = presentation.Slides.Count;
            this.loaded = true;
            return true;
        }

        /*
         * This function quits the presentation
         */
        public void Unload()
        {
            // Needs a prior Load; closes the presentation before quitting the PowerPoint instance
            // that Load created.
            this.presentation.Close();
            this.application.Quit();
            this.loaded = false;
        }

        /* Return true if presentation is currently showing, this is an extremely not so efficient way of doing it, although it's the best solution thus far */
        public bool Loaded()
        {
            if (this.loaded)
            {
                try
                {
                    // The value is never used; what matters is whether reading the show window
                    // throws, and a throw makes this return false.
                    Slide current_slide = presentation.SlideShowWindow.View.LastSlideViewed;
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
                return false;
        }

        /*
         * This function shows the slide and sets the current slide number to 1
         */
        public void Show ( bool registered ) 
        {
            // Run creates the show window that First, CurrentShowPosition and DrawMarker all rely
            // on, so it has to come first.
            this.presentation.SlideShowSettings.Run ();
            this.presentation.SlideShowWindow.View.First ();
            this.cur_slide = this.presentation.SlideShowWindow.View.CurrentShowPosition;

            if ( ! registered )
                this.DrawMarker ();
        }

        /* This function handles navigation events */
        public void NavigateSlide ( Direction direction, bool registered ) 
        {
            switch ( direction ) 
            {
                /* rewind to first slide */
                case Direction.FirstSlide:
                    this.presentation.SlideShowWindow.View.First();
                    break;
                /* jump to last slide */
                case Direction.LastSlide:
                    this.presentation.SlideShowWindow.View.Last();
                    break;
                /* jump to next slide */
                case Direction.NextSlide:
                    this.presentation.SlideShowWindow.View.Next();
                    break;
                /* jump to previous slide */
                case Direction.PreviousSlide:
                    this.presentation.SlideShowWindow.View.Previous();
                    break;
            }
            // The marker is drawn after the move, so it appears on the slide now shown and not on
            // the one just left.
            if ( ! registered )
                this.DrawMarker ();
            // Read after the move, so cur_slide records where the show actually is, not where it
            // was asked to go.
            this.cur_slide = this.presentation.SlideShowWindow.View.CurrentShowPosition;
        }

        /* This function draws marker as an indication that iClickr is actually connected in case the PC is hidden */
        public void DrawMarker() 
        {
            // Draws four figures side by side, each 50 units tall starting at y 20, with left
            // edges at x 20, 60, 100 and 160 as x advances by 40, 40 and 60.
            int x = 20;
            int y = 20;
            this.presentation.SlideShowWindow.View.DrawLine( x, y, x, y + 50);
            this.presentation.SlideShowWindow.View.DrawLine( x, y, x + 20, y );
            this.presentation.SlideShowWindow.View.DrawLine( x + 20, y, x + 30, y + 10);
            this.presentation.SlideShowWindow.View.DrawLine (x, y + 50, x + 20, y + 50);
            this.presentation.SlideShowWindow.View.DrawLine( x + 20, y + 50, x + 30, y + 40);
            this.presentation.SlideShowWindow.View.DrawLine( x + 30, y + 10, x + 30, y + 40);

            x += 40;
            this.presentation.SlideShowWindow.View.DrawLine( x, y, x, y + 50);
            this.presentation.SlideShowWindow.View.DrawLine( x, y, x + 30, y );
            this.presentation.SlideShowWindow.View.DrawLine( x, y + 50, x + 30, y + 50);
            this.presentation.SlideShowWindow.View.DrawLine( x, y + 25, x + 30, y + 25);

            x += 40;
            this.presentation.SlideShowWindow.View.DrawLine( x, y, x, y + 50);
            this.presentation.SlideShowWindow.View.DrawLine( x, y, x + 25, y + 40);
            this.presentation.SlideShowWindow.View.DrawLine( x + 25, y + 40, x + 50, y );
            this.presentation.SlideShowWindow.View.DrawLine( x + 50, y, x + 50, y + 50);

            x += 60;
            this.presentation.SlideShowWindow.View.DrawLine (x, y + 10, x, y + 40);
            this.presentation.SlideShowWindow.View.DrawLine (x + 30, y + 10, x + 30, y + 40);
            this.presentation.SlideShowWindow.View.DrawLine (x + 10, y, x + 20, y );
            this.presentation.SlideShowWindow.View.DrawLine (x + 10, y + 50, x + 20, y + 50);
            this.presentation.SlideShowWindow.View.DrawLine (x, y + 10, x + 10, y );
            this.presentation.SlideShowWindow.View.DrawLine (x + 30, y + 10, x + 20, y );
            this.presentation.SlideShowWindow.View.DrawLine (x, y + 40, x + 10, y + 50);
            this.presentation.SlideShowWindow.View.DrawLine (x + 30, y + 40, x + 20, y + 50);
        }
    }
}
