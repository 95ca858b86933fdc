namespace LandeVo
{
    /// <summary>
    /// Pairs the downloaded records with the status report sent back for them.
    /// </summary>
    public class AbastecimentosEnvelopeDTO
    {
        public AbastecimentosResponseDTO AbastecimentosResponse { get; set; }
        public AbastecimentosPayloadDTO AbastecimentosPayload { get; set; }
    }
}
