// Stand-in of the maker's ItfTools library: its Czech texts.
namespace ItfTools.Resources
{
    public static class Strings
    {
        public const string dlg_config = "Nastavení";
        public const string dlg_error = "Chyba";
        public const string dlg_question = "Dotaz";
        public const string dlg_info = "Informace";
        public const string dlg_password = "Heslo";
        public const string txt_version = "Verze:";
        public const string txt_login = "Přihlásit";
        public const string txt_noentry = "nezadáno";
        public const string txt_ok = "OK";
        public const string txt_cancel = "Zrušit";
        public const string txt_yes = "Ano";
        public const string txt_no = "Ne";
        public const string txt_password = "Zadejte heslo";
        public const string txt_password_new = "Zadejte nové heslo";
        public const string txt_password_again = "Zopakujte nové heslo";
        public const string txt_logs_sent = "Logy byly odeslány.";
        public const string err_null_config = "Konfigurace není načtena!";
        public const string err_login_pin_empty = "Zadejte PIN nebo přiložte NFC čip!";
        public const string err_login_pin_wrong = "Neplatný PIN nebo NFC čip!";
        public const string err_password_wrong = "Chybné heslo!";
        public const string err_connection = "Nepodařilo se připojit k serveru XGate";
        public const string conf_connection = "Připojení XGate";
        public const string conf_connection_address = "Adresa serveru";
        public const string conf_connection_port = "Port";
        public const string conf_connection_key = "Šifrovací klíč";
        public const string conf_device = "Zařízení";
        public const string conf_device_name = "Název zařízení";
        public const string conf_device_lock_config = "Heslo nastavení (změnit)";
        public const string conf_reader_barcode = "Čtečka čárových kódů";
        public const string conf_reader_barcode_enable = "Povolit čtečku";
        public const string conf_reader_broadcast_data = "Broadcast akce a klíč dat";
        public const string conf_reader_broadcast = "Akce";
        public const string conf_reader_data = "Klíč dat";
        public const string conf_log = "Logování";
        public const string conf_log_enable = "Zapnout logování";
        public const string conf_log_clear = "Smazat logy";
        public const string conf_log_send = "Odeslat logy";
    }
}
