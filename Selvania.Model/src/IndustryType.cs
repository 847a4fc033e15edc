/*
 * Catering and supermarket industry kinds, each with a neutral variant, numbered 0–3.
 */
namespace Selvania.Model
{
    public enum IndustryType
    {
        cache_name_catering = 0,
        cachae_name_supermarket = 1,
        cache_name_catering_neutral = 2,
        cachae_name_supermarket_neutral = 3,
    }
}
