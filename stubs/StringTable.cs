// Stand-in for the program's hidden string table, which is not part of this source. Each member
// returns its own token ("Text" and its number), never the hidden text.
namespace App
{
    /// <summary>
    /// Token-returning stand-in for the hidden string table.
    /// </summary>
    internal static class StringTable
    {
        public static string ReadText17() { return "Text17"; }
        public static string ReadText32() { return "Text32"; }
        public static string ReadText46() { return "Text46"; }
        public static string ReadText66() { return "Text66"; }
        public static string ReadText67() { return "Text67"; }
        public static string ReadText68() { return "Text68"; }
        public static string ReadText69() { return "Text69"; }
        public static string ReadText70() { return "Text70"; }
        public static string ReadText71() { return "Text71"; }
        public static string ReadText72() { return "Text72"; }
        public static string ReadText73() { return "Text73"; }
        public static string ReadText74() { return "Text74"; }
        public static string ReadText75() { return "Text75"; }
        public static string ReadText76() { return "Text76"; }
        public static string ReadText77() { return "Text77"; }
        public static string ReadText78() { return "Text78"; }
        public static string ReadText79() { return "Text79"; }
        public static string ReadText80() { return "Text80"; }
        public static string ReadText81() { return "Text81"; }
        public static string ReadText82() { return "Text82"; }
        public static string ReadText83() { return "Text83"; }
        public static string ReadText84() { return "Text84"; }
        public static string ReadText85() { return "Text85"; }
        public static string ReadText86() { return "Text86"; }
        public static string ReadText87() { return "Text87"; }
        public static string ReadText88() { return "Text88"; }
        public static string ReadText89() { return "Text89"; }
        public static string ReadText90() { return "Text90"; }
        public static string ReadText91() { return "Text91"; }
        public static string ReadText92() { return "Text92"; }
        public static string ReadText93() { return "Text93"; }
        public static string ReadText94() { return "Text94"; }
        public static string ReadText95() { return "Text95"; }
        public static string ReadText96() { return "Text96"; }
        public static string ReadText97() { return "Text97"; }
        public static string ReadText98() { return "Text98"; }
        public static string ReadText99() { return "Text99"; }
        public static string ReadText100() { return "Text100"; }
        public static string ReadText101() { return "Text101"; }
        public static string ReadText102() { return "Text102"; }
        public static string ReadText103() { return "Text103"; }
        public static string ReadText104() { return "Text104"; }
        public static string ReadText105() { return "Text105"; }
        public static string ReadText106() { return "Text106"; }
        public static string ReadText107() { return "Text107"; }
        public static string ReadText108() { return "Text108"; }
        public static string ReadText109() { return "Text109"; }
        public static string ReadText110() { return "Text110"; }
        public static string ReadText111() { return "Text111"; }
        public static string ReadText112() { return "Text112"; }
        public static string ReadText113() { return "Text113"; }
        public static string ReadText114() { return "Text114"; }
        public static string ReadText115() { return "Text115"; }
        public static string ReadText116() { return "Text116"; }
        public static string ReadText117() { return "Text117"; }
        public static string ReadText118() { return "Text118"; }
        public static string ReadText119() { return "Text119"; }
        public static string ReadText120() { return "Text120"; }
        public static string ReadText121() { return "Text121"; }
        public static string ReadText122() { return "Text122"; }
        public static string ReadText123() { return "Text123"; }
        public static string ReadText124() { return "Text124"; }
        public static string ReadText125() { return "Text125"; }
        public static string ReadText126() { return "Text126"; }
        public static string ReadText127() { return "Text127"; }
        public static string ReadText128() { return "Text128"; }
        public static string ReadText129() { return "Text129"; }
        public static string ReadText130() { return "Text130"; }
        public static string ReadText131() { return "Text131"; }
        public static string ReadText132() { return "Text132"; }
        public static string ReadText133() { return "Text133"; }
        public static string ReadText134() { return "Text134"; }
        public static string ReadText135() { return "Text135"; }
        public static string ReadText136() { return "Text136"; }
        public static string ReadText137() { return "Text137"; }
        public static string ReadText138() { return "Text138"; }
        public static string ReadText139() { return "Text139"; }
        public static string ReadText140() { return "Text140"; }
        public static string ReadText141() { return "Text141"; }
        public static string ReadText142() { return "Text142"; }
        public static string ReadText143() { return "Text143"; }
        public static string ReadText144() { return "Text144"; }
        public static string ReadText145() { return "Text145"; }
        public static string ReadText146() { return "Text146"; }
        public static string ReadText147() { return "Text147"; }
        public static string ReadText148() { return "Text148"; }
        public static string ReadText149() { return "Text149"; }
        public static string ReadText150() { return "Text150"; }
        public static string ReadText151() { return "Text151"; }
        public static string ReadText152() { return "Text152"; }
        public static string ReadText153() { return "Text153"; }
        public static string ReadText154() { return "Text154"; }
        public static string ReadText155() { return "Text155"; }
        public static string ReadText156() { return "Text156"; }
        public static string ReadText157() { return "Text157"; }
    }
}
