<?xml version="1.0" encoding="utf-8"?>
<!-- One device's compared settings (Diff.xsl's output) as CSV. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:include href="common.xslt"/>
  <xsl:output method="text" encoding="utf-8"/>
  <xsl:param name="outputdate"/>
  <xsl:param name="mastername"/>
  <xsl:param name="devicename"/>
  <xsl:param name="modified"/>
  <xsl:param name="created"/>
  <xsl:param name="count"/>

  <xsl:template match="/">
    <xsl:value-of select="concat('出力日時,', $outputdate, '&#13;&#10;')"/>
    <xsl:value-of select="concat('マスター設定デバイス名,', $mastername, '&#13;&#10;')"/>
    <xsl:value-of select="concat('マスター設定最終更新日時,', $modified, '&#13;&#10;')"/>
    <xsl:value-of select="concat('デバイス名,', $devicename, '&#13;&#10;')"/>
    <xsl:value-of select="concat('取得日時,', $created, '&#13;&#10;')"/>
    <xsl:value-of select="concat('差異がある項目数,', $count, '&#13;&#10;&#13;&#10;')"/>
    <xsl:text>項目,デバイスの値,マスターの値,結果&#13;&#10;</xsl:text>
    <xsl:for-each select="//*[@match or @unique]">
      <xsl:call-template name="path"/>
      <xsl:call-template name="cells"><xsl:with-param name="nodes" select="."/></xsl:call-template>
      <xsl:call-template name="cells"><xsl:with-param name="nodes" select="@master"/></xsl:call-template>
      <xsl:text>,</xsl:text>
      <xsl:call-template name="result"/>
      <xsl:text>&#13;&#10;</xsl:text>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
