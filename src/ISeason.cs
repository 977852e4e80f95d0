// A piece of seasonal decoration that SeasonManager loads and unloads with the season.
public interface ISeason
{
    void Load();

    void Unload();
}
