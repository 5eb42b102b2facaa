<?xml version="1.0" encoding="utf-8"?>
<!-- One row of the device list. The output goes through string.Format: no braces. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8"/>
  <xsl:param name="uuid"/>
  <xsl:param name="ball"/>
  <xsl:param name="islink"/>
  <xsl:param name="show"/>
  <xsl:param name="ball2"/>
  <xsl:param name="key"/>

  <xsl:template match="/Root">
    <tr>
      <td><img src="{$ball}" width="16" height="16"/></td>
      <td>
        <xsl:if test="$show = 'true'">
          <img src="{$ball2}" width="16" height="16"/>
          <xsl:value-of select="concat(' ', $key)"/>
        </xsl:if>
      </td>
      <td>
        <xsl:choose>
          <xsl:when test="$islink = 'true'">
            <a href="diff?SelectedDevice={$uuid}"><xsl:value-of select="DeviceName"/></a>
          </xsl:when>
          <xsl:otherwise><xsl:value-of select="DeviceName"/></xsl:otherwise>
        </xsl:choose>
      </td>
      <td><xsl:value-of select="Date"/></td>
      <td><xsl:value-of select="Tag"/></td>
    </tr>
  </xsl:template>
</xsl:stylesheet>
