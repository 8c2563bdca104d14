/*
 * Holds one flag per dictionary choice in the UI: two radio states and four checkbox states.
 */
namespace RapidDict.Model
{
    public struct CheckBoxStatus
    {
        public bool modelEijiroRadio;
        public bool modelEJDicRadio;
        public bool modelEijiroCheckbox;
        public bool modelWaeijiroCheckbox;
        public bool modelRyakugoroCheckbox;
        public bool modelReijiroCheckbox;
    }
}
