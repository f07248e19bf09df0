/*
 * Lists application categories, starting with None, followed by general categories, a run of game
 * genres, then more general categories through Weather.
 */
namespace MonoDevelop.MonoMac
{
    public enum MonoMacApplicationCategory
    {
        None,
        Business,
        DeveloperTools,
        Education,
        Entertainment,
        Finance,
        Games,
        /// <summary>
        /// The entries from ActionGames through WordGames are game genres, placed right after Games
        /// and before the general categories resume.
        /// </summary>
        ActionGames,
        AdventureGames,
        ArcadeGames,
        BoardGames,
        CardGames,
        CasinoGames,
        DiceGames,
        EducationalGames,
        FamilyGames,
        KidsGames,
        MusicGames,
        PuzzleGames,
        RacingGames,
        RolePlayingGames,
        SimulationGames,
        SportsGames,
        StrategyGames,
        TriviaGames,
        WordGames,
        GraphicsDesign,
        HealthcareFitness,
        Lifestyle,
        Medical,
        Music,
        News,
        Photography,
        Productivity,
        Reference,
        SocialNetworking,
        Sports,
        Travel,
        Utilities,
        Video,
        Weather
    }
}
