namespace WELTETIX.TV.Teletext
{
    /// <summary>Mode bits of the X/26 enhancement triplets (EN 300 706, tables 26 and 27).</summary>
    internal enum TeletextCommands
    {
        // row address triplets
        ttxSetFullScreenColor = 0x00,
        /// <summary>
        /// Row-address group: DecodePacket26Triplet uses these names only when the address is 40 or
        /// more, so they may reuse column-group values.
        /// </summary>
        ttxSetFullRowColor = 0x01,
        ttxSetActivePosition = 0x04,
        ttxSetAddressDisplayRow0 = 0x07,
        ttxSetPDCCountryOfOriginAndProgrammeSource = 0x08,
        ttxSetPDCMonthAndDay = 0x09,
        ttxSetPDCCursorRowAndAnouncedStartingTimeHours = 0x0A,
        ttxSetPDCCursorRowAndAnouncedFinishingTimeHours = 0x0B,
        ttxSetPDCCursorRowAndLocalTimeOffset = 0x0C,
        ttxSetPDCCursorRowAndSeriesIdentifierAndSeriesCode = 0x0D,
        ttxSetOriginModifier = 0x10,
        ttxSetObjectInvocation1 = 0x11,
        ttxSetObjectInvocation2 = 0x12,
        ttxSetObjectInvocation3 = 0x13,
        ttxSetObjectDefinition1 = 0x15,
        ttxSetObjectDefinition2 = 0x16,
        ttxSetObjectDefinition3 = 0x17,
        ttxSetDRCSMode = 0x18,
        ttxTerminationMarker = 0x1F,

        // column address triplets
        ttxSetForeGroundColor = 0x00,
        /// <summary>
        /// Column-address group, used when the address is below 40. Names that share a value cannot
        /// appear in one switch, so each group keeps its own switch.
        /// </summary>
        ttxSetBlockMosaicFromG1 = 0x01,
        ttxSetLineDrawingFromG3_27 = 0x02,
        ttxSetBackgroundColor = 0x03,
        ttxSetPDCCursorColumnAndAnouncedStartingFinishingTimeMinutes = 0x06,
        ttxSetAdditionalFlashFunctions = 0x07,
        ttxSetModifiedG0AndG2CharSet = 0x08,
        ttxSetCharacterFromG0 = 0x09,
        ttxSetLineDrawingFromG3_11 = 0x0B,
        ttxSetDisplayAttributes = 0x0C,
        ttxSetDRCSCharInvocation = 0x0D,
        ttxSetFontStyle = 0x0E,
        ttxSetCharacterFromG2 = 0x0F,
    }
}
