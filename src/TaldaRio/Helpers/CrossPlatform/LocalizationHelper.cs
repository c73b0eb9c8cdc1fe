/*
 * Serves user-facing strings by key, choosing the text for the device language from a table built
 * once in the static constructor. Keys are lowercased both when stored and when looked up, so
 * lookups ignore case. GetLocale uses the device's language code when the key has text for it,
 * otherwise the "en" text, and then fills placeholders from its arguments. Each entry below has an
 * "en" text; some also have es, pt and it.
 */
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;
using PriroVio;

namespace TaldaRio.Helpers.CrossPlatform
{
    public static class LocalizationHelper
    {
        /// <summary>
        /// Maps a lowercased key to a Hashtable from language code to text.
        /// </summary>
        private static Dictionary<string, Hashtable> locales;
        /// <summary>
        /// Fallback language code, present in every entry registered below.
        /// </summary>
        public const string DEFAULT_LOCALE = "en";

        public const string INFO_EXTERNAL_STORAGE_AUTHORIZATION = "System.Info.ExternalStorageAuthorization";
        public const string ERROR_GENERIC_TITLE = "System.Errors.GenericTitle";
        public const string ERROR_NOT_ENOUGH_DISK_SPACE = "System.Errors.NotEnoughDiskSpace";

        public const string ERROR_EXTERNAL_STORAGE_UNAUTHORIZED_DENYED_TITLE =
            "System.Errors.ExternalStorageUnhautorizedDenyedTitle";

        public const string ERROR_EXTERNAL_STORAGE_UNAUTHORIZED_REMEMBERED_DENYED_TITLE =
            "System.Errors.ExternalStorageUnhautorizedDenyedRememberedTitle";

        public const string ERROR_EXTERNAL_STORAGE_UNAUTHORIZED = "System.Errors.ExternalStorageUnauthorized";

        public const string ERROR_EXTERNAL_STORAGE_UNAUTHORIZED_REMEMBERED =
            "System.Info.ExternalStorageUnauthorizedRemembered";

        public const string BUTTON_ACCEPT_EXTERNAL_STORAGE_UNAUTHORIZED =
            "System.Buttons.ExternalStorageUnhautorizedAccept";

        public const string BUTTON_ACCEPT_EXTERNAL_STORAGE_UNAUTHORIZED_REMEMBERED =
            "System.Buttons.ExternalStorageUnhautorizedAcceptRemembered";

        public const string BUTTON_ACCEPT = "System.Buttons.Accept";
        public const string BUTTON_CANCEL = "System.Buttons.Cancel";
        public const string BUTTON_CONTINUE = "System.Buttons.Continue";
        public const string BUTTON_EXIT_GAME = "System.Buttons.ExitGame";
        public const string BUTTON_TRY_AGAIN = "System.Buttons.TryAgain";

        static LocalizationHelper()
        {
            locales = new Dictionary<string, Hashtable>();

            //System Info
            locales[INFO_EXTERNAL_STORAGE_AUTHORIZATION.ToLower()] = new Hashtable
            {
                {DEFAULT_LOCALE, "You are going to be asked about a permission, it'ts necessary"},
                {"es", "Te vamos a pedir un permiso aceptalo"},
            };

            //System Error
            locales[ERROR_GENERIC_TITLE.ToLower()] = new Hashtable
            {
                {DEFAULT_LOCALE, "Oooops"}
            };

            // The {0} placeholder is filled with the required megabytes passed as an argument to
            // GetLocale.
            locales[ERROR_NOT_ENOUGH_DISK_SPACE.ToLower()] = new Hashtable
            {
                {
                    DEFAULT_LOCALE, "Not enough disk space, the game needs at least {0} MB on your internal or extenal storage.\n" +
                                    "Please free up some space and try again."
                },
                {
                    "es", "No hay espacio de disco suficiente, el juego necesita almenos {0} MB de espacio interno o externo.\n" +
                          "Libere espacio e inténtelo de nuevo."
                },
                {
                    "pt", "Não há espaço em disco suficiente, o jogo precisa de pelo menos {0} MB de espaço interno ou externo. \n" +
                          "Libere espaço e tente novamente."
                },
                {
                    "it", "Non c' è abbastanza spazio su disco, il gioco ha bisogno di almeno {0} MB di spazio interno o esterno. \n" +
                          "Si prega di liberare un po' di spazio e riprovare."
                }
            };

            locales[ERROR_EXTERNAL_STORAGE_UNAUTHORIZED_DENYED_TITLE.ToLower()] = new Hashtable
            {
                {DEFAULT_LOCALE, "Can you accept the permission?"},
                {"es", "¿Puedes aceptar los permisos?"},
                {"pt", "Você pode aceitar ou permissões?"},
                {"it", "Puoi accettare i permessi?"}
            };

            locales[ERROR_EXTERNAL_STORAGE_UNAUTHORIZED_REMEMBERED_DENYED_TITLE.ToLower()] = new Hashtable
            {
                {DEFAULT_LOCALE, "Active the permission to save your progress"},
                {"es", "Activa el permiso para guardar tu progreso"},
                {"pt", "Ative as permissões para salvar seu progresso "},
                {"it", "Attiva i permessi per salvare i tuoi progressi"}
            };

            locales[ERROR_EXTERNAL_STORAGE_UNAUTHORIZED.ToLower()] = new Hashtable
            {
                {
                    DEFAULT_LOCALE, "It is important that you accept it to not lose your progress"
                },
                {
                    "es",
                    "Es importante aceptarlos para no perder tu progreso"
                },
                {
                    "pt",
                    "É importante aceitá-los, porque sem eles você não poderá salvar seu progresso no jogo"
                },
                {
                    "it",
                    "E' importante accettarli per non perdere i progressi nel gioco"
                }
            };

            locales[ERROR_EXTERNAL_STORAGE_UNAUTHORIZED_REMEMBERED.ToLower()] = new Hashtable
            {
                {
                    DEFAULT_LOCALE,
                    "How to do it? Go to the options of the app, click on permissions and accept the storage permission."
                },
                {
                    "es",
                    "¿Cómo hacerlo? Accede a las opciones de la app, haz clic en permisos y acepta el permiso de almacenamiento."
                },
                {
                    "pt",
                    "Como fazer isso? Acesse as opções do aplicativo, clique em permissões e aceite a permissão de armazenamento."
                },
                {
                    "it",
                    "Come si fa? Accedi alle opzioni dell'app, fai clic sui permessi e accetta l'autorizzazione di archiviazione."
                }
            };

            //System Buttons
            locales[BUTTON_ACCEPT_EXTERNAL_STORAGE_UNAUTHORIZED.ToLower()] = new Hashtable
            {
                {DEFAULT_LOCALE, "Accept"},
                {"es", "Acepta"},
                {"pt", "Aceita"},
                {"it", "Accetta"}
            };

            locales[BUTTON_ACCEPT_EXTERNAL_STORAGE_UNAUTHORIZED_REMEMBERED.ToLower()] = new Hashtable
            {
                {DEFAULT_LOCALE, "I do"},
                {"es", "Lo hago"},
                {"pt", "eu faço"},
                {"it", "Lo faccio"}
            };

            locales[BUTTON_ACCEPT.ToLower()] = new Hashtable
            {
                {DEFAULT_LOCALE, "Accept"},
                {"es", "Aceptar"}
            };

            locales[BUTTON_CANCEL.ToLower()] = new Hashtable
            {
                {DEFAULT_LOCALE, "Cancel"},
                {"es", "Cancelar"}
            };
            
            locales[BUTTON_CONTINUE.ToLower()] = new Hashtable
            {
                {DEFAULT_LOCALE, "Continue"},
                {"es", "Continuar"}
            };
            
            locales[BUTTON_EXIT_GAME.ToLower()] = new Hashtable
            {
                {DEFAULT_LOCALE, "Exit Game"},
                {"es", "Salir del juego"}
            };
            
            locales[BUTTON_TRY_AGAIN.ToLower()] = new Hashtable
            {
                {DEFAULT_LOCALE, "Try Again"},
                {"es", "Volver a intentarlo"}
            };
        }

        /// <summary>
        /// Reads the device locale on every access, so a locale change is seen on the next lookup.
        /// </summary>
        public static string Locale => (PSPluginController.GetDeviceLocale().ToLower());

        public static string LocaleCode => (LocaleCodes.LocaleCode(Locale));

        public static string GetLocale(string key, params object[] args)
        {
            // Indexing the dictionary throws KeyNotFoundException for a key that was never
            // registered, so only the keys set up above can be looked up.
            Hashtable item = locales[key.ToLower()];
            // LocaleCode is read twice here. When it has no entry in this key's table, the "en"
            // text is used; for example, a French device gets the English disk-space message.
            string result = ((item.ContainsKey(LocaleCode)
                ? item.GetString(LocaleCode, key)
                : item[DEFAULT_LOCALE]) as string);
            // A null result falls back to the key itself, unformatted; otherwise the text goes
            // through Fmt with the arguments.
            return result != null ? result.Fmt(args) : key;
        }
    }
}
