// Stand-in of the maker's ItfTools library: the password dialogs.
using System;
using System.Threading.Tasks;
using ItfTools.Resources;
using Xamarin.Forms;

namespace ItfTools
{
    public static class MessageBoxEx
    {
        private static Task<string> Prompt(Page APage, string AMessage)
        {
            return APage.DisplayPromptAsync(Strings.dlg_password, AMessage, Strings.txt_ok, Strings.txt_cancel);
        }

        /// <summary>
        /// True when the entry matches APassword; a wrong entry is reported when AShowError.
        /// </summary>
        public static async Task<bool> CheckPassword(Page APage, BaseConfig AConfig, string APassword, bool AShowError)
        {
            string sHeslo = await Prompt(APage, Strings.txt_password);
            if (sHeslo == null)
                return false;
            if (sHeslo == APassword.ToStringDef())
                return true;
            if (AShowError)
                await AConfig.DoLogError(nameof(CheckPassword), Strings.err_password_wrong);
            return false;
        }

        /// <summary>
        /// Asks the current password when one is set, then the new one twice; (true, new) only when
        /// all match, else (false, current).
        /// </summary>
        public static async Task<Tuple<bool, string>> ChangePassword(Page APage, BaseConfig AConfig, string ACurrent, bool AShowError)
        {
            Tuple<bool, string> oZrusit = Tuple.Create(false, ACurrent);
            if ((ACurrent.ToStringDef() != "") && !await CheckPassword(APage, AConfig, ACurrent, AShowError))
                return oZrusit;
            string sNove = await Prompt(APage, Strings.txt_password_new);
            if (sNove == null)
                return oZrusit;
            string sZnovu = await Prompt(APage, Strings.txt_password_again);
            if (sZnovu != sNove)
            {
                if (AShowError && (sZnovu != null))
                    await AConfig.DoLogError(nameof(ChangePassword), Strings.err_password_wrong);
                return oZrusit;
            }
            return Tuple.Create(true, sNove);
        }
    }
}
