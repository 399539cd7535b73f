/*
 * Pairs an audio variable name with its value for set-variable messages.
 */
namespace SoundMachine
{
    public struct VariableSetter
    {
        public string name;
        public float value;

        public VariableSetter(string name, float value)
        {
            this.name = name;
            this.value = value;
        }
    }
}
