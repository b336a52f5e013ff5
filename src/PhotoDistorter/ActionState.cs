/*
 * Three distinct integer constants, 0 to 2, one per kind of user action.
 */
namespace PhotoDistorter
{
    class ActionState
    {
        public const int drag_all = 0;
        public const int add_new_point = 1;
        public const int move_point = 2;
    }
}
