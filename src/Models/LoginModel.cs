/*
 * Holds login form input checked through DataAnnotations. Both fields start empty, so Required
 * fails until the user enters values.
 */
using System.ComponentModel.DataAnnotations;

namespace TorlaDor.Models
{
    public class LoginModel
    {
        [Required(ErrorMessage = "Email is required.")]
        [System.ComponentModel.DataAnnotations.EmailAddress(ErrorMessage = "Invalid email format.")]
        public string Email { get; set; } = string.Empty;

        [Required(ErrorMessage = "Password is required.")]
        public string Password { get; set; } = string.Empty;
    }
}
