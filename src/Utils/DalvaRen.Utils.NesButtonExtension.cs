/*
 * Tests whether a button's bit is set in an int that holds the states of several buttons.
 */
namespace DalvaRen.Utils
{
    public static class NesButtonExtenssion
    {
        public static bool IsPressed(this int value, NesButton button)
        {

            return (value & (int) button) != 0;
        }
    }



}
