/*
 * Request body for a password reset, carrying an email and a new password.
 */
namespace IXVATO.API.Models
{
    public class ResetPasswordModel
    {
        public string Email { get; set; } 
        public string Password { get; set; }   
    }
}
