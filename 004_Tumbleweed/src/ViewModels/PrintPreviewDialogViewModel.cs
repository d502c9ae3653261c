/*
 * Builds a print preview of a list of diagram images and sends it to a printer. The constructor
 * lists the local print queues and selects the first. Choosing a queue refills the orientation and
 * paper-size lists and resets both selections to their first entries. Every change of queue, paper
 * size, orientation, scale or margin rebuilds the FixedDocument in UpdateDocument, one page per
 * image, and publishes it through Document. Print hands that document and its print ticket to the
 * selected queue.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Printing;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace Tumbleweed.ViewModels
{
    internal sealed class PrintPreviewDialogViewModel : INotifyPropertyChanged
    {
        // Масштабирование диаграммы при печати.
        public const double DiagramScaleStep = 0.1;

        // Выбранная очередь печати.
        private int selectedPrintQueueIndex = -1;
        
        // Размер бумаги выбранной очереди печати (PrintQueues[selectedPrintQueue])
        private int selectedPageMediaSizeIndex = -1;
        
        // Ориентация страницы бумаги выбранной очереди печати (PrintQueues[selectedPrintQueue])
        private int selectedPageOrientationInfoIndex = -1;

        // Масштаб диаграммы.
        private double diagramScale = 1.0;

        /// <summary>
        /// Used as the margin on all four sides. UpdateDocument multiplies it by a fixed factor, so
        /// the default 10 becomes about 37.8 page units, and a page 800 units wide keeps a content
        /// box about 724 wide.
        /// </summary>
        private double pageMargin = 10.0;

        /// <summary>
        /// Each entry becomes one page, in list order. The list itself is stored, not copied, so
        /// entries added to it later appear at the next rebuild.
        /// </summary>
        private IList<ImageSource> imageSourceList;

        /// <summary>
        /// Holds the last document that was built without an exception. Print reads this field
        /// directly.
        /// </summary>
        private FixedDocument document;

        // Свойства
        #region Properties

        public ObservableCollection<PrintQueue> PrintQueues { get; private set; } =
            new ObservableCollection<PrintQueue>();

        public int SelectedPrintQueueIndex
        {
            get => selectedPrintQueueIndex;
            set
            {
                if (selectedPrintQueueIndex != value)
                {
                    selectedPrintQueueIndex = value;

                    // The two lists are refilled before the indices are reset, because the resets
                    // trigger rebuilds that read from these lists.
                    UpdatePageOrientations();

                    UpdatePageMediaSizes();

                    // О реординации там все просто, потому что она всегда одна.
                    SelectedPageOrientationInfoIndex = 0;
                    // А вот масштаб бумаги по-умолчанию еще надо будет вычислять исходя из размеров схемы,
                    // т.е на первом месте в PrintCapabilities.PageMediaSizeCapability - размер А4,
                    // а нам может потребоваться формат А1, например.
                    SelectedPageMediaSizeIndex = 0;

                    // On the first selection the orientation index goes from -1 to 0 while the
                    // paper index is still -1, so that rebuild throws on the index and
                    // UpdateDocument drops it; the paper reset then builds the document. On later
                    // queue changes both indices are already 0, neither setter fires, and only
                    // this call rebuilds for the new queue's paper sizes.
                    UpdateDocument();
                    NotifyPropertyChanged();
                }
            }
        }

        public ObservableCollection<PageOrientationInfo> PageOrientations { get; private set; } =
            new ObservableCollection<PageOrientationInfo>();

        public ObservableCollection<PageMediaSize> PageMediaSizes { get; private set; } =
            new ObservableCollection<PageMediaSize>();

        public int SelectedPageMediaSizeIndex
        {
            get => selectedPageMediaSizeIndex;
            set
            {
                if (selectedPageMediaSizeIndex != value)
                {
                    selectedPageMediaSizeIndex = value;
                    UpdateDocument();
                    NotifyPropertyChanged();
                }
            }
        }

        public int SelectedPageOrientationInfoIndex
        {
            get => selectedPageOrientationInfoIndex;
            set
            {
                if (selectedPageOrientationInfoIndex != value)
                {
                    selectedPageOrientationInfoIndex = value;
                    UpdateDocument();
                    NotifyPropertyChanged();
                }
            }
        }

        public FixedDocument Document
        {
            get => document;
            set
            {
                if (document != value)
                {
                    document = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Applied to both axes of every image. Each step method moves it by DiagramScaleStep, so
        /// one increment from the initial 1.0 gives 1.1. Setting the same value again does not
        /// rebuild.
        /// </summary>
        public double DiagramScale
        {
            get => diagramScale;
            set
            {
                if (diagramScale != value)
                {
                    diagramScale = value;
                    UpdateDocument();
                    NotifyPropertyChanged();
                }
            }
        }

        public double PageMargin
        {
            get => pageMargin;
            set
            {
                if (pageMargin != value)
                {
                    pageMargin = value;
                    UpdateDocument();
                    NotifyPropertyChanged();
                }
            }
        }
        #endregion

        #region PageOrientationInfo Class

        /// <summary>
        /// Pairs an orientation value with the caption shown for it in the list.
        /// </summary>
        public sealed class PageOrientationInfo
        {
            public PageOrientation PageOrientation { get; set; }
            public String Name { get; set; }
        }

        #endregion
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged([CallerMemberName] String name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        public PrintPreviewDialogViewModel(IList<ImageSource> imageSourceList)
        {
            this.imageSourceList = imageSourceList;

            // Only the queues known to the local print server are offered.
            LocalPrintServer printServer = new LocalPrintServer();
            foreach (PrintQueue printQueue in printServer.GetPrintQueues())
            {
                PrintQueues.Add(printQueue);
            }
            // The field starts at -1, so when any queue exists this assignment runs the setter
            // and builds the first preview.
            if (PrintQueues.Count > 0)
                SelectedPrintQueueIndex = 0;
        }

        public void UpdateDocument()
        {
            // Only ArgumentOutOfRangeException is caught, which covers a selected index of -1 or
            // one past the end of either list. Document then keeps its previous value.
            try
            {
                // Converts the margin setting into page units; the default 10 gives about 37.8.
                double margin = PageMargin * 3.7795275590551185;

                // Выбор соответствующих ориентации, масштабу, скейлам и тд...
                PageOrientation pageOrientation = PageOrientations[SelectedPageOrientationInfoIndex].PageOrientation;
                PageMediaSize pageMediaSize = PageMediaSizes[SelectedPageMediaSizeIndex];
                // Landscape swaps the paper's width and height, so a 500 by 700 size becomes 700
                // by 500.
                Size pageSize = (pageOrientation == PageOrientation.Portrait)
                                    ? new Size((double)pageMediaSize.Width, (double)pageMediaSize.Height)
                                    : new Size((double)pageMediaSize.Height, (double)pageMediaSize.Width);

                // The ticket is set on the document and on every page, and Print passes the
                // document's ticket on. The printed output therefore uses the same paper and
                // orientation as the preview.
                PrintTicket printTicket = new PrintTicket
                {
                    PageMediaSize = pageMediaSize,
                    PageOrientation = pageOrientation,
                    OutputQuality = OutputQuality.High
                };

                // Built in a local variable and published through the property only at the end, so
                // a build that throws leaves the previous preview in place.
                FixedDocument document = new FixedDocument() { PrintTicket = printTicket };

                foreach (var imageSource in imageSourceList)
                {
                    // Задание документа необходимо, когда много страниц.
                    // Задание размера бумаги необходимо, во-первых, для масштабирования всей схемы, во-вторых для расположения на одном листе диаграмм с разной шириной.
                    // Оступы тоже предусмотрены, при печати не вся бумага нужна.
                    FixedPage page = new FixedPage()
                    {
                        Width = pageSize.Width,
                        Height = pageSize.Height,
                        ContentBox = new Rect(margin, margin, pageSize.Width - 2.0 * margin, pageSize.Height - 2.0 * margin),
                        PrintTicket = document.PrintTicket
                    };

                    // Ограничим размер схемы на бумаге формой этой бумаги...
                    Size size = new Size(Math.Min(imageSource.Width, page.ContentBox.Width), Math.Min(imageSource.Height, page.ContentBox.Height));

                    // The image keeps its source's width and height and is scaled by DiagramScale.
                    // Measuring and arranging it against the clipped size fixes its layout before
                    // it is added to the page. For example, a 1000 by 500 source on a 724 by 1047
                    // content box is clipped to 724 by 500.
                    Image image = new Image() { Source = imageSource, Height = imageSource.Height, Width = imageSource.Width };
                    image.LayoutTransform = new ScaleTransform(DiagramScale, DiagramScale); // == image, потому что иначе отражает только те факты, когда схема помещается в размеры бумаги.
                    image.Measure(size);
                    image.Arrange(new Rect(size));

                    // Places the image at the content box's top-left corner, margin units in from
                    // the page's left and top edges.
                    FixedPage.SetLeft(image, margin);
                    FixedPage.SetTop(image, margin);
                    page.Children.Add(image);

                    // A FixedDocument takes pages only through PageContent, so each FixedPage is
                    // wrapped in its own PageContent.
                    PageContent pageContent = new PageContent();
                    ((IAddChild)pageContent).AddChild(page);
                    document.Pages.Add(pageContent);
                }

                Document = document;
            }
            catch (ArgumentOutOfRangeException) { /* Если обновить быстро, то часто возникает ошибка с printTicket, поймаем её на обновлении и будем считать, что ошибка не возникла, т.к refresh инициируется всегда... */ }
        }

        public void IncrementDiagramScale()
        {
            DiagramScale += DiagramScaleStep;
        }

        public void DecrementDiagramScale()
        {
            DiagramScale -= DiagramScaleStep;
        }

        public void Print()
        {
            // No dialog is shown. The current document goes straight to the selected queue with
            // its own ticket, under the job name "Схема".
            PrintDialog printDialog = new PrintDialog()
            {
                PrintTicket = document.PrintTicket as PrintTicket,
                PrintQueue = PrintQueues[SelectedPrintQueueIndex]
            };

            printDialog.PrintDocument(document.DocumentPaginator, "Схема");
        }

        /// <summary>
        /// Fills the same two entries for every queue, portrait first, so index 0 always means
        /// portrait.
        /// </summary>
        private void UpdatePageOrientations()
        {
            PageOrientations.Clear();

            // Специфика технологии - перечисляемые значения, например
            // PageOrientations, выпадают об get-only свойств:
            //  PrintCapabilities.PageOrientationCapability TypeLoadException 
            //  PrintCapabilities.PageMediaSizeCapability IndexOutOfRanceException
            // И т.д. поэтому все собираем руками, хотя теоретически PrintCapabilities
            // в которых наверняка перечислены БОЛЬШЕ возможностей...зло!

            PageOrientations.Add(new PageOrientationInfo() { PageOrientation = PageOrientation.Portrait, Name = "Книжная" });
            PageOrientations.Add(new PageOrientationInfo() { PageOrientation = PageOrientation.Landscape, Name = "Альбомная" });
        }

        private void UpdatePageMediaSizes()
        {
            // Paper sizes are listed in the order the selected queue reports them, so index 0 is
            // whatever size the printer names first.
            PrintCapabilities printCapabilities = PrintQueues[SelectedPrintQueueIndex].GetPrintCapabilities();

            // Это тоже смотрим выше - про специфику только-на-чтение для перечислений в этой технологии.
            PageMediaSizes.Clear();
            foreach (PageMediaSize pageMediaSize in printCapabilities.PageMediaSizeCapability)
            {
                PageMediaSizes.Add(pageMediaSize);
            }
        }
    }
}
