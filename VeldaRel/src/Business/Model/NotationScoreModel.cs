namespace VeldaRel.Business.Model
{
    public class NotationScoreModel
    {
        public int Score { get; set; }
    }
}
