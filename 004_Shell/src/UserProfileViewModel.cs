/*
 * Builds the display text for a user's profile card and a sign-out command from a User. Each text
 * field falls back to a placeholder when its source is blank.
 */
using System;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Tools.User;

internal sealed partial class UserProfileViewModel : ObservableObject
{
    [ObservableProperty()]
    private string firstLetters;

    [ObservableProperty()]
    private string fullName;

    [ObservableProperty()]
    private string email;

    [ObservableProperty()]
    private string signOutButtonText;

    private readonly ICommand signOutButtonCommand;

    public UserProfileViewModel(Tools.User.User user, string signOutButtonText, Action onSignOutButtonTapped)
    {
        // The command can always execute and ignores its parameter; a null callback makes it do
        // nothing.
        this.signOutButtonCommand = new RelayCommand2(sender => onSignOutButtonTapped?.Invoke(), sender => true);
        // Initials need both names to be non-blank: Ada and Lovelace give AL; otherwise a fixed
        // placeholder is shown.
        FirstLetters = !string.IsNullOrWhiteSpace(user.Firstname) && !string.IsNullOrWhiteSpace(user.Lastname) ? $"{user.Firstname[0]}{user.Lastname[0]}".ToUpper() : StringDecoder.GetString(1375962602);
        // Prefers FullName, then Username, then the same placeholder that Email falls back to.
        FullName = !string.IsNullOrWhiteSpace(user.FullName) ? user.FullName : !string.IsNullOrWhiteSpace(user.Username) ? user.Username : StringDecoder.GetString(1375962611);
        Email = !string.IsNullOrWhiteSpace(user.Email) ? user.Email : StringDecoder.GetString(1375962611);
        this.SignOutButtonText = signOutButtonText;
    }

    public ICommand SignOutButtonCommand
    {
        get
        {
            return this.signOutButtonCommand;
        }
    }
}
