/*
 * Drives a five-slide onboarding carousel whose slides are built in the constructor. The model
 * listens to its own PropertyChanged event, so a change of carousel position decides whether the
 * close control is shown, revealing it only on the last slide. An optional delegate passed as
 * navigation data is told when the tutorial closes, just before the page is popped. Appearing
 * marks the tutorial as seen in the cache service.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using FenreTia.Models;
using Xamarin.Forms;
using FenreTia.Services;

namespace FenreTia.PageModels
{
    public class TutorialPageModel : BasePageModel
    {
        #region Public properties
        /// <summary>
        /// Plain auto-property: replacing the collection raises no change notification, so the
        /// slides are filled in place in the constructor.
        /// </summary>
        public ObservableCollection<Tutorial> Tutorials { get; set; }


        private int _carouselPosition;
        public int CarouselPosition
        {
            get
            {
                return _carouselPosition;
            }
            set
            {
                _carouselPosition = value;
                RaisePropertyChanged(nameof(CarouselPosition));
            }
        }

        private Boolean _closeIsVisible;
        public Boolean CloseIsVisible
        {
            get
            {
                return _closeIsVisible;
            }
            set
            {
                _closeIsVisible = value;
                RaisePropertyChanged(nameof(CloseIsVisible));
            }
        }

        private ICommand _closeTutorialTap;
        public ICommand CloseTutorialTap
        {
            get
            {
                return _closeTutorialTap;
            }
            set
            {
                _closeTutorialTap = value;
                RaisePropertyChanged(nameof(CloseTutorialTap));
            }
        }

        /// <summary>
        /// Set either through this property or by Init, which writes the field directly and raises
        /// no PropertyChanged.
        /// </summary>
        private TutorialPageDelegate _delegate;
        public TutorialPageDelegate Delegate
        {
            get
            {
                return _delegate;
            }
            set
            {
                _delegate = value;
                RaisePropertyChanged(nameof(Delegate));

            }
        }
        #endregion

        #region Contructor
        public TutorialPageModel(IRestServices restServices, IDataServices dataServices, ICacheServices cacheServices) : base(restServices, dataServices, cacheServices)
        {
            // Hidden at start because the carousel opens on slide index 0.
            this.CloseIsVisible = false;

            // Order matters: the last slide added here must sit at the index tested in the
            // PropertyChanged handler below.
            this.Tutorials = new ObservableCollection<Tutorial>();
            this.Tutorials.Add(new Tutorial()
            {
                HeaderLabel = "SCEGLI LA TUA CITTA'",
                DescriptionLabel = "Selezionala dall’elenco.\nSe la tua città non è presente,\nlo sarà molto presto!",
                TutorialImageSource = "tutorial_scegli_citta"
            });

            this.Tutorials.Add(new Tutorial()
            {
                HeaderLabel = "RICERCA",
                DescriptionLabel = "Visualizza l’elenco di smartphone\ne tablet usati in vendita nel negozio\ndella tua città.\nRicerca il modello da te desiderato.",
                TutorialImageSource = "tutorial_ricerca"
            });

            this.Tutorials.Add(new Tutorial()
            {
                HeaderLabel = "COMPRA",
                DescriptionLabel = "Trovata l’inserzione che fa per te,\ncontatta, visita la pagina dell’offerta\no raggiungi fisicamente\nil rivenditore della tua città.",
                TutorialImageSource = "tutorial_compra"
            });

            this.Tutorials.Add(new Tutorial()
            {
                HeaderLabel = "RIMANI AGGIORNATO",
                DescriptionLabel = "Tieni sotto controllo lo stato\ndelle tue ricerche attraverso\nl’area notifiche.",
                TutorialImageSource = "tutorial_notifiche"
            });

            this.Tutorials.Add(new Tutorial()
            {
                HeaderLabel = "VENDI",
                DescriptionLabel = "Scopri il valore del tuo dispositivo,\ne trova un rivenditore nella tua città\nper effettuare la compravendita..",
                TutorialImageSource = "tutorial_vendi"
            });

            // A null delegate skips the notification; the pop follows either way.
            this.CloseTutorialTap = new Command(async () =>
            {
                if (_delegate != null)
                {
                    _delegate.tutorialClosed();
                }
                await CoreMethods.PopPageModel(true, true);
            });

            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "CarouselPosition")
                {
                    // Index 4 is the fifth and last slide. For example, moving from 3 to 4 shows
                    // the close control, and going back to 3 hides it again.
                    this.CloseIsVisible = (CarouselPosition == 4);
                }
            };
        }
        #endregion

        #region Presentation logic
        public override void Init(object initData)
        {
            base.Init(initData);

            // A null initData keeps any delegate already set through the property.
            if (initData != null)
            {
                this._delegate = (TutorialPageDelegate)initData;
            }
        }
        #endregion

        #region Callbacks

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            if (_cacheServices != null)
            {
                // Set every time the page appears, not only on close, so leaving before the last
                // slide still counts as seen.
                _cacheServices.TutorialAlreadySeen = true;
            }
        }
        #endregion
    }
}
