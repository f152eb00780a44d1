// Stand-in for PowerPoint and its interop assembly: a plain host that lets SlideControl run
// here. It reads the number of slides from the .pptx, keeps the show's position and the lines
// drawn on it, and writes each thing it is told on standard output. It renders nothing.
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    public class ApplicationClass
    {
        public Presentations Presentations = new Presentations();

        public void Quit()
        {
            Console.WriteLine("PowerPoint: quit");
        }
    }

    public class Presentations
    {
        public Presentation Open(string fileName, Microsoft.Office.Core.MsoTriState readOnly,
            Microsoft.Office.Core.MsoTriState untitled, Microsoft.Office.Core.MsoTriState withWindow)
        {
            // Opens the file as a zip package and counts its slide parts, so a binary .ppt throws
            // here, whereas PowerPoint opens both .ppt and .pptx.
            using (ZipArchive zip = ZipFile.OpenRead(fileName))
            {
                int count = zip.Entries.Count(e => Regex.IsMatch(e.FullName, @"^ppt/slides/slide\d+\.xml$"));
                Console.WriteLine("PowerPoint: open {0}, {1} slides", fileName, count);
                return new Presentation(count);
            }
        }
    }

    public class Presentation
    {
        public Slides Slides;
        public SlideShowSettings SlideShowSettings;
        internal SlideShowWindow window;

        internal Presentation(int count)
        {
            Slides = new Slides { Count = count };
            SlideShowSettings = new SlideShowSettings(this);
        }

        public SlideShowWindow SlideShowWindow
        {
            get
            {
                if (window == null)
                    throw new InvalidOperationException("No slide show is running.");
                return window;
            }
        }

        public void Close()
        {
            window = null;
            Console.WriteLine("PowerPoint: close");
        }
    }

    public class Slides
    {
        public int Count;
    }

    public class Slide
    {
    }

    public class SlideShowSettings
    {
        private readonly Presentation presentation;

        internal SlideShowSettings(Presentation presentation)
        {
            this.presentation = presentation;
        }

        public SlideShowWindow Run()
        {
            presentation.window = new SlideShowWindow { View = new SlideShowView(presentation.Slides.Count) };
            Console.WriteLine("PowerPoint: slide show runs");
            return presentation.window;
        }
    }

    public class SlideShowWindow
    {
        public SlideShowView View;
    }

    public class SlideShowView
    {
        private readonly int count;
        public int CurrentShowPosition = 1;
        public List<float[]> Lines = new List<float[]>();

        internal SlideShowView(int count)
        {
            this.count = count;
        }

        public Slide LastSlideViewed
        {
            // Always a new empty Slide, unlike PowerPoint, which returns the slide last viewed.
            get { return new Slide(); }
        }

        public void First() { GotoSlide(1); }
        public void Last() { GotoSlide(count); }
        public void Next() { GotoSlide(Math.Min(CurrentShowPosition + 1, count)); }
        public void Previous() { GotoSlide(Math.Max(CurrentShowPosition - 1, 1)); }

        private void GotoSlide(int position)
        {
            CurrentShowPosition = position;
            Lines.Clear();
            Console.WriteLine("PowerPoint: slide {0} of {1}", position, count);
        }

        public void DrawLine(float beginX, float beginY, float endX, float endY)
        {
            Lines.Add(new[] { beginX, beginY, endX, endY });
            Console.WriteLine("PowerPoint: line ({0},{1})-({2},{3})", beginX, beginY, endX, endY);
        }
    }
}
