/*
 * AccountKit login methods, with phone at 0 and email at 1.
 */
namespace TaldaRio.AccountKit {
    public enum LoginType {
        Phone = 0,
        Email = 1
    }
}
