/*
 * Holds the installer's user-facing strings as properties that stay null until LoadEnglish or
 * LoadPolish fills them. Callers read them only after one of those methods has run. Strings
 * containing {0}, {1} or {2} are templates that the calling code completes with String.Format.
 */
using System.Linq;

namespace CrystalLauncherInstaller
{
    class LangMan
    {
        /// <summary>
        /// Each property has a private setter, so only the two Load methods change the text. Each
        /// dl_ string is shown while the runtime and launcher files are fetched.
        /// </summary>
        public string dl_checkinupdate { get; private set; }
        public string dl_damagedfile { get; private set; }
        public string dl_datafailed { get; private set; }
        public string dl_dlruntime { get; private set; }
        public string dl_extractruntime { get; private set; }
        public string dl_file { get; private set; }
        public string dl_unabledlallf { get; private set; }
        public string dl_unabledlruntime { get; private set; }

        public string info { get; private set; }

        /// <summary>
        /// Holds the two-letter code of the loaded set, either "en" or "pl".
        /// </summary>
        public string currentLanguage { get; private set; }

        public string dl_exception { get; private set; }

        public string cancel { get; private set; }

        public string notacces { get; private set; }

        public void LoadEnglish()
        {
            dl_checkinupdate = "Checking for updates...";
            // {0} receives the bare file name of the download that failed its hash check.
            dl_damagedfile = "Damaged file {0}";
            dl_datafailed = "Unable to fetch required data from server.\nFirst run must be invoked only with working internet connection!";
            dl_dlruntime = "Downloading runtime...";
            dl_extractruntime = "Extracting runtime...";
            dl_file = "Downloading file {0}...";
            dl_unabledlallf = "Unable to download some files...";
            dl_unabledlruntime = "Unable to download runtime!";
            dl_exception = "Unexpected exception was throwned in installation progress...\nPlease report this on our Discord - https://support-site.example/p/discord";

            info = "Information";

            currentLanguage = "en";

            //other:
            cancel = "Cancel";


            // Takes three arguments: the directory that could not be written, then two lines that
            // Program fills with the exception's message and its stack trace.
            notacces = "Unable to access directory\n{0}\n\nPlease choose another one.\n\n{1}\n{2}";
        }

        /// <summary>
        /// Assigns the same thirteen properties as LoadEnglish, so calling either method replaces
        /// every string the other one set.
        /// </summary>
        public void LoadPolish()
        {
            dl_checkinupdate = "Sprawdzanie aktualizacji...";
            dl_damagedfile = "Uszkodzony plik {0}";
            dl_datafailed = "Nie udało się pobrać potrzebnych danych.\nSprawdź czy posiadasz działające połączenie internetowe!";
            dl_dlruntime = "Pobieranie środowiska uruchomieniowego...";
            dl_extractruntime = "Rozpakowywanie środowiska uruchomieniowego...";
            dl_file = "Pobieranie pliku {0}...";
            dl_unabledlallf = "Nie udało się pobrać potrzebnych plików...";
            dl_unabledlruntime = "Nie udało się pobrać środowiska uruchomieniowego!";
            dl_exception = "Nieznany wyjątek został wykryty podczas instalacji...\nProszę zgłosić ten błąd na naszym Discordzie - https://support-site-pl.example/p/discord";

            info = "Informacja";

            currentLanguage = "pl";


            //other:
            cancel = "Anuluj";

            notacces = "Nie można zapisać do katalogu\n{0}\n\nProszę wybrać inny.\n\n{1}\n{2}";
        }
    }
}
