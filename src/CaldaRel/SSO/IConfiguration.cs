namespace CaldaRel.SSO
{
    /// <summary>
    /// Supplies the settings for signing users in through the account service. All members are
    /// read-only, so the implementing class decides where the values come from.
    /// </summary>
    public interface IConfiguration
    {
        string AuthenticationUrl { get; }

        /// <summary>
        /// URL de connection au backend du service de gestion des utilisateurs Magnet Enterprise
        /// </summary>
        string MagnetEnterpriseApiUrl { get; }

        /// <summary>
        /// URL de register de l'utilisateur dans la plateform Magnet enterprise.
        /// </summary>
        string RegisterUserUrl { get; }
        string ResetPasswordUrl { get; }

        string ClientId { get; }
        /// <summary>
        /// Secret paired with ClientId when the client authenticates.
        /// </summary>
        string ClientSecret { get; }

        string LiveServiceClientId { get; }

        string ServerSuffix { get; }
    }

}
