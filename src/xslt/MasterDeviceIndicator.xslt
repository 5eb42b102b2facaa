<?xml version="1.0" encoding="utf-8"?>
<!-- Where the settings being edited come from: the master or a device. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8"/>

  <xsl:template match="/Root">
    <xsl:choose>
      <xsl:when test="MasterInfo">
        <xsl:value-of select="concat('マスター設定 (', MasterInfo/Name, ')')"/>
      </xsl:when>
      <xsl:otherwise>
        <xsl:value-of select="concat('デバイス ', DeviceName, ' (', Date, ')')"/>
      </xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
