/*
 * Named profiles, implicitly numbered from zero: Movie is 0, Intelligent 5.
 */
namespace ZentaTor {
  public enum LocalProfile {
    Movie,
    Music,
    Game,
    Voice,
    Advanced,
    Intelligent
  }
}
