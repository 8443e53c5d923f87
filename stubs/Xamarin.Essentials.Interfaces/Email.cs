// Stand-in for Xamarin.Essentials.Interfaces (not served): IEmail and its implementation over Xamarin.Essentials.Email.
using System.Threading.Tasks;

namespace Xamarin.Essentials.Interfaces
{
    public interface IEmail
    {
        Task ComposeAsync(EmailMessage message);
    }

    public class EmailImplementation : IEssentialsImplementation, IEmail
    {
        public Task ComposeAsync(EmailMessage message) => Email.ComposeAsync(message);
    }
}
