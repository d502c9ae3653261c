/*
 * Account name and password of a device user, with change notifications for the user page; the
 * constructors set the fields directly, so creating an object raises no notification.
 */
namespace ELRITOR.Model
{
    /// <summary>
    /// A device user account as the user page lists and edits it.
    /// </summary>
    public class UserModel : Notifier
    {
        private string nameUser;
        private string passUser;

        public UserModel()
        {
        }

        public UserModel(string nameUser)
        {
            this.nameUser = nameUser;
        }

        public UserModel(string nameUser, string passUser)
        {
            this.nameUser = nameUser;
            this.passUser = passUser;
        }

        public string NameUser
        {
            get => nameUser;
            set { nameUser = value; NotifyPropertyChanged(); }
        }

        public string PassUser
        {
            get => passUser;
            set { passUser = value; NotifyPropertyChanged(); }
        }
    }
}
