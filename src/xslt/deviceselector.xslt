<?xml version="1.0" encoding="utf-8"?>
<!-- One device to choose as the source of the master settings. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8"/>

  <xsl:template match="/Root">
    <tr>
      <td class="t_line07">
        <input type="radio" name="SelectedDevice" value="{UniqueDeviceID}" required="required"/>
        <xsl:value-of select="DeviceName"/>
      </td>
      <td class="t_line01 no_img"><xsl:value-of select="Date"/></td>
      <td class="t_line01 no_img"><xsl:value-of select="Tag"/></td>
    </tr>
  </xsl:template>
</xsl:stylesheet>
