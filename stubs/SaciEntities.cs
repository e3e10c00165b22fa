// Stand-in for the entity library: a session and the application type that the token cache is keyed on.
namespace SaciEntities.Sessions
{
    public enum Type
    {
    }

    public class Aplication
    {
        public Type type;
    }

    public class Session
    {
        public Aplication aplication;
    }
}
